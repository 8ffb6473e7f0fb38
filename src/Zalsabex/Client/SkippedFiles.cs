using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
	/// <summary>
	/// The library's skipped files as a data source for the maintenance page: the server's list,
	/// narrowed by a filter (text found in the file's path or the reason it was skipped) and
	/// ordered by a sort key (path, reason, size, created, modified). Changed fires after a new
	/// filter or sort.
	/// </summary>
	public class SkippedFiles : IDataSource
	{
		readonly IList<SkippedFile> _all;
		List<SkippedFile> _list;
		string _filter;
		string _sort;

		public SkippedFiles(IList<SkippedFile> files, string filter, string sort)
		{
			_all = files ?? new List<SkippedFile>();
			_filter = filter;
			_sort = sort;
			Update();
		}

		public event DataSourceChangedDelegate Changed;

		public int Count { get { return _list.Count; } }
		public int property_count { get { return _list.Count; } }

		object IDataSource.this[int index] { get { return _list[index]; } }

		public SkippedFile subscript_get(int index)
		{
			return _list[index];
		}

		public void method_filter(string filter)
		{
			_filter = filter;
			Update();
			Changed?.Invoke(this);
		}

		public void method_sort(string sort)
		{
			_sort = sort;
			Update();
			Changed?.Invoke(this);
		}

		/// <summary>
		/// Hands the shown list as text, one file a line: path, reason, size, tab-separated.
		/// </summary>
		public void method_export(Action<string> cb)
		{
			var sb = new StringBuilder();
			foreach (var f in _list)
				sb.Append(PathOf(f)).Append('\t').Append(f.Reason).Append('\t').Append(f.FileSize).Append('\n');
			cb(sb.ToString());
		}

		static string PathOf(SkippedFile f)
		{
			return f.ContentLocation?.RelativePath ?? "";
		}

		void Update()
		{
			IEnumerable<SkippedFile> files = _all;
			if (!string.IsNullOrEmpty(_filter))
				files = files.Where(f => PathOf(f).Contains(_filter, StringComparison.OrdinalIgnoreCase) ||
					(f.Reason ?? "").Contains(_filter, StringComparison.OrdinalIgnoreCase));
			switch (_sort)
			{
				case "reason": files = files.OrderBy(f => f.Reason, StringComparer.OrdinalIgnoreCase); break;
				case "size": files = files.OrderBy(f => f.FileSize ?? 0); break;
				case "created": files = files.OrderBy(f => f.CreationTime ?? DateTime.MinValue); break;
				case "modified": files = files.OrderBy(f => f.ModificationTime ?? DateTime.MinValue); break;
				default: files = files.OrderBy(PathOf, StringComparer.OrdinalIgnoreCase); break;
			}
			_list = files.ToList();
		}
	}
}

namespace QuameRio
{
	/// <summary>
	/// One section of a dynamic list's label data (the ruler beside the list): the next ItemCount
	/// items carry this label. The models build lists of these (disc runs, letters); the list
	/// reads the labels and marks the section under the pointer as highlighted.
	/// </summary>
	public class DynamicListSection
	{
		public string Label { get; set; }
		public string ShortLabel { get; set; }
		public string Section { get; set; }
		public int ItemCount { get; set; }
		public bool Highlighted { get; set; }
	}
}

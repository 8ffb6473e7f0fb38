/*
 * Loads each font file path into unmanaged memory once and keeps the result in a static cache, so
 * faces opened on the same path read one buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using FreeType;
using Base;

namespace Caltevia
{
	internal class NotoFontFile
	{
		static Dictionary<string, NotoFontFile> _filecache = new Dictionary<string, NotoFontFile>();

		public string Name { get { return _filename; } }
		internal string _filename;
		internal IntPtr _file;
		internal int _filesz;

		internal static NotoFontFile GetFile(string filename)
		{
			NotoFontFile nff = new NotoFontFile();
			nff._filename = string.Intern(filename);
			NotoFontFile nf;
			if (!_filecache.TryGetValue(filename, out nf))
			{
				if (File.Exists(filename))
				{
					try
					{
						// The bytes are copied to unmanaged memory because FreeType memory faces
						// keep reading the buffer while the face lives.
						var b = File.ReadAllBytes(filename);
						nff._filesz = b.Length;
						nff._file = Marshal.AllocHGlobal(nff._filesz);
						Marshal.Copy(b, 0, nff._file, nff._filesz);
					}
					catch {
						// Failed loads are never cached, so a later call retries them.
						return null;
					}
				}
				else
				{
					return null;
				}

				_filecache[filename] = nff;
			}
			else
			{
				// Each call returns a new object, but it shares the cached buffer.
				nff._file = nf._file;
				nff._filesz = nf._filesz;
			}
			return nff;
		}
	}
}

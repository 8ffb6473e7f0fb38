/*
 * Contract for a storage backend addressed through directory handles. Handles come synchronously
 * from a full path or from a parent plus a name, while every I/O operation is asynchronous,
 * cancellable and reports its outcome through a Result. Most operations name their target relative
 * to a parent directory and accept either a bare name or a partial path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Base;

#nullable enable
namespace Zalsabex.FileSystem;

public interface IFileSystemService : IDisposable
{
  IFileSystemDir GetDir(string fullpath);

  Task<Result<IFileSystemDir>> MkDir(string fullpath, CancellationToken canceltoken);

  IFileSystemDir GetDir(IFileSystemDir parent, string dirname);

  Task<Result<IFileSystemDir>> MkDir(IFileSystemDir dir, CancellationToken canceltoken);

  Task<Result<IFileSystemDir>> MkDir(
    IFileSystemDir parent,
    string dir_name_or_partial_path,
    CancellationToken canceltoken);

  Task<Result<List<IFileSystemEntry>>> LsDir(IFileSystemDir dir, CancellationToken canceltoken);

  Task<Result<FileSystemSpace>> GetSpace(IFileSystemDir dir, CancellationToken canceltoken);

  Task<Result> RmFile(IFileSystemDir parent, string file_name_or_partial_path, CancellationToken canceltoken);

  Task<Result> RmDir(IFileSystemDir parent, string dir_name_or_partial_path, CancellationToken canceltoken);

  /// <summary>
  /// The success value is a FileSystemEntryType, which lets a caller tell a directory from a file
  /// or another kind of entry.
  /// </summary>
  Task<Result<FileSystemEntryType>> Exists(
    IFileSystemDir parent,
    string name_or_partial_path,
    CancellationToken canceltoken);

  /// <summary>
  /// Content is copied into the caller-supplied copyto stream rather than returned.
  /// </summary>
  Task<Result> GetFile(
    IFileSystemDir parent,
    string name_or_partial_path,
    Stream copyto,
    CancellationToken canceltoken);

  Task<Result> PutFile(
    Stream src,
    IFileSystemDir destdir,
    string dest_file_name_or_partial_path,
    bool overwrite,
    CancellationToken canceltoken);

  Task<Result> Move(
    IFileSystemDir parent,
    string name_or_partial_path,
    IFileSystemDir newparent,
    string new_name_or_partial_path,
    CancellationToken canceltoken);
}

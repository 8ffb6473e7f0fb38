/*
 * A filesystem service that also handles OAuth: it builds an authorization URL, completes login
 * from a returned code, checks or refreshes the token, and raises NotLoggedIn.
 */
using Base;
using System;
using System.Threading;
using System.Threading.Tasks;

#nullable enable
namespace Zalsabex.FileSystem;

public interface IFileSystemOAuthService : IFileSystemService, IDisposable
{
  string Credentials { get; }

  string RequestOAuthUrl();

  bool Init(string creds);

  Task<Result> FinishOAuth(string code, CancellationToken canceltoken);

  Task<Result> CheckAuth(CancellationToken canceltoken);

  Task<Result<JDictionary>> RefreshToken(CancellationToken canceltoken);

  event Action NotLoggedIn;
}

/*
 * Holds an authorization outcome: a success flag, a date header and authorization header text.
 */
using System;

namespace Zalsabex.ServiceProxies
{
    public sealed class AuthorizeResult
    {
        public bool IsSuccess { get; set; }
        public DateTime DateHeader { get; set; }
        public string AuthorizationHeader { get; set; }


    }
}

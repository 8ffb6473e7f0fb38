/*
 * Application exception for an unavailable service, with a default message when none is given.
 */
using System;

namespace Zalsabex.Metadata;

public class ServiceUnavailableException : ApplicationException
{
    public ServiceUnavailableException() : base("service is unavailable") { }
    public ServiceUnavailableException(string s) : base(s) { }
}

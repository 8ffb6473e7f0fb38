/*
 * Declares the callback shape that receives an exception together with its ExceptionInfo.
 */
using System;

namespace Zalsabex.Exceptions;

public delegate void UnhandledExceptionEventDelegate(Exception exception, ExceptionInfo exceptionInfo);

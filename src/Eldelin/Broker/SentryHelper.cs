/*
 * Wraps the Sentry SDK for the broker. It maps the app's Crumb levels to Sentry breadcrumb and
 * event levels and adds breadcrumbs tagged with the caller's method, file name and line, which the
 * caller-info attributes fill in. It also keeps the most recent network operation as scope context
 * and captures messages with optional tags and extras. Every public method catches all exceptions,
 * so a reporting failure never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Sentry;

namespace Eldelin.Broker
{
	public static class SentryHelper
	{
		/// <summary>
		/// Critical and Fatal both become Critical; any unlisted value falls back to Info.
		/// </summary>
		static BreadcrumbLevel ToBreadcrumbLevel(Crumb level)
		{
			switch (level)
			{
			case Crumb.Debug:
				return BreadcrumbLevel.Debug;
			case Crumb.Info:
				return BreadcrumbLevel.Info;
			case Crumb.Warning:
				return BreadcrumbLevel.Warning;
			case Crumb.Error:
				return BreadcrumbLevel.Error;
			case Crumb.Critical:
				return BreadcrumbLevel.Critical;
			case Crumb.Fatal:
				return BreadcrumbLevel.Critical;
			default:
				return BreadcrumbLevel.Info;
			}
		}

		/// <summary>
		/// Here Critical drops to Error while Fatal stays Fatal; unlisted values become Info.
		/// </summary>
		static SentryLevel ToSentryLevel(Crumb level)
		{
			switch (level)
			{
			case Crumb.Debug:
				return SentryLevel.Debug;
			case Crumb.Info:
				return SentryLevel.Info;
			case Crumb.Warning:
				return SentryLevel.Warning;
			case Crumb.Error:
				return SentryLevel.Error;
			case Crumb.Critical:
				return SentryLevel.Error;
			case Crumb.Fatal:
				return SentryLevel.Fatal;
			default:
				return SentryLevel.Info;
			}
		}

		/// <summary>
		/// Callers normally pass only message, category and level; the last three parameters are
		/// supplied by the compiler at the call site.
		/// </summary>
		public static void AddBreadcrumb(string message
									  , string category = null
									  , Crumb level = Crumb.Info
									  , [CallerMemberName] string memberName = ""
									  , [CallerFilePath] string filePath = ""
									  , [CallerLineNumber] int lineNumber = 0)
		{
			try
			{
				// Keeps only the file name from the caller's full source path.
				var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);

				var data = new Dictionary<string, string>
				{
					{ "method", memberName },
					{ "file", fileName },
					{ "line", lineNumber.ToString() }
				};

				// Arguments are message, category, type (left null), data and level, in that
				// order.
				SentrySdk.AddBreadcrumb(
					message,
					category,
					null,
					data,
					ToBreadcrumbLevel(level)
				);
			}
			catch
			{
				// Swallow breadcrumb errors to keep the caller's flow intact.
			}
		}

		/// <summary>
		/// Each call replaces the single "last_network_operation" context on the current scope, so
		/// only the latest operation is kept. It also adds a breadcrumb in the "network" category.
		/// </summary>
		public static void RecordNetworkOperation(string operation
		                                        , string endpoint
		                                        , string details = null
		                                        , [CallerMemberName] string memberName = ""
		                                        , [CallerFilePath] string filePath = ""
		                                        , [CallerLineNumber] int lineNumber = 0)
		{
			try
			{
				var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);

				// Store network operation context that can be accessed if we crash
				SentrySdk.ConfigureScope(scope =>
				{
					// The timestamp is UTC in the round-trip "o" format.
					scope.Contexts["last_network_operation"] = new
					{
						operation = operation,
						endpoint = endpoint,
						details = details,
						caller_method = memberName,
						caller_file = fileName,
						caller_line = lineNumber,
						timestamp = DateTime.UtcNow.ToString("o")
					};
				});

				// Add breadcrumb
				var data = new Dictionary<string, string>
				{
					{ "method", memberName },
					{ "file", fileName },
					{ "line", lineNumber.ToString() }
				};

				// Message reads "operation: endpoint", with " (details)" appended only when
				// details is non-empty.
				SentrySdk.AddBreadcrumb(
					string.IsNullOrEmpty(details) 
						? $"{operation}: {endpoint}" 
						: $"{operation}: {endpoint} ({details})",
					"network",
					null,
					data,
					BreadcrumbLevel.Info
				);
			}
			catch
			{
				// Swallow breadcrumb errors to keep the network operation flow intact.
			}
		}

		public static void CaptureMessage(string message, Crumb level = Crumb.Info)
		{
			try
			{
				// The message is sent as an event at the level mapped from the Crumb value.
				SentrySdk.CaptureMessage(message, ToSentryLevel(level));
			}
			catch
			{
				// Swallow capture errors to keep the flow intact.
			}
		}

		/// <summary>
		/// Tags and extras are applied inside the scope callback, so they are attached to this
		/// captured message; null dictionaries are skipped.
		/// </summary>
		public static void CaptureMessage(string message
		                                , Crumb level
		                                , IDictionary<string, string> tags
		                                , IDictionary<string, object> extras = null)
		{
			try
			{
				SentrySdk.CaptureMessage(message, scope =>
				{
					if (tags != null)
					{
						foreach (var kv in tags)
						{
							scope.SetTag(kv.Key, kv.Value);
						}
					}

					if (extras != null)
					{
						foreach (var kv in extras)
						{
							scope.SetExtra(kv.Key, kv.Value);
						}
					}
				}, ToSentryLevel(level));
			}
			catch
			{
				// Swallow capture errors to keep the flow intact.
			}
		}
	}
}

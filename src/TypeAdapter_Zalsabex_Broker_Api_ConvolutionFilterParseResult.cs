/*
 * Reads and writes the IsSuccess and Errors properties of a ConvolutionFilterParseResult that
 * arrives as an untyped object. Each read is wrapped through scope.MakeDynamic, and each incoming
 * Value is converted to the property's type with scope.CoerceValue before it is assigned.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ConvolutionFilterParseResult
{

/// <summary>
/// Casting _this throws InvalidCastException when it is not a ConvolutionFilterParseResult, and
/// every accessor here has that precondition.
/// </summary>
public static Value property_get_is_success(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.ConvolutionFilterParseResult) _this).IsSuccess);
}

public static Value property_get_errors(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.ConvolutionFilterParseResult) _this).Errors);
}

public static void property_set_is_success(Zendazo.Runtime.Binding scope, object _this, Value property_value)
{
((Zalsabex.Broker.Api.ConvolutionFilterParseResult) _this).IsSuccess = (System.Boolean) scope.CoerceValue(property_value, typeof(System.Boolean));
}

public static void property_set_errors(Zendazo.Runtime.Binding scope, object _this, Value property_value)
{
((Zalsabex.Broker.Api.ConvolutionFilterParseResult) _this).Errors = (System.Collections.Generic.IList<Zalsabex.Broker.Api.ConvolutionFilterParseError>) scope.CoerceValue(property_value, typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.ConvolutionFilterParseError>));
}

}

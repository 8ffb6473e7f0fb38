/*
 * Exposes the four properties of a ConvolutionFilterParseError to the script runtime as named
 * getter and setter functions. Each getter casts the untyped target and wraps the property value
 * with binding.MakeDynamic. Each setter converts the incoming Value with binding.CoerceValue to
 * the property's declared type, then casts and assigns it.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_ConvolutionFilterParseError
{
	/// <summary>
	/// Every accessor casts target first, so passing an object of any other type throws
	/// InvalidCastException before the property is touched.
	/// </summary>
	public static Value property_get_value(Binding binding, object target)
	{
		return binding.MakeDynamic(((ConvolutionFilterParseError)target).Value);
	}
	
	public static Value property_get_line_number(Binding binding, object target)
	{
		return binding.MakeDynamic(((ConvolutionFilterParseError)target).LineNumber);
	}
	
	public static Value property_get_file_name(Binding binding, object target)
	{
		return binding.MakeDynamic(((ConvolutionFilterParseError)target).FileName);
	}
	
	public static Value property_get_error_key(Binding binding, object target)
	{
		return binding.MakeDynamic(((ConvolutionFilterParseError)target).ErrorKey);
	}
	
	public static void property_set_value(Binding binding, object target, Value value)
	{
		((ConvolutionFilterParseError)target).Value = (string)binding.CoerceValue(value, typeof(string));
	}
	
	/// <summary>
	/// CoerceValue is asked for int?, so the result unboxes either to a number or to null; a boxed
	/// value of a different numeric type would fail this cast.
	/// </summary>
	public static void property_set_line_number(Binding binding, object target, Value value)
	{
		((ConvolutionFilterParseError)target).LineNumber = (Nullable<int>)binding.CoerceValue(value, typeof(Nullable<int>));
	}
	
	public static void property_set_file_name(Binding binding, object target, Value value)
	{
		((ConvolutionFilterParseError)target).FileName = (string)binding.CoerceValue(value, typeof(string));
	}
	
	public static void property_set_error_key(Binding binding, object target, Value value)
	{
		((ConvolutionFilterParseError)target).ErrorKey = (string)binding.CoerceValue(value, typeof(string));
	}
}

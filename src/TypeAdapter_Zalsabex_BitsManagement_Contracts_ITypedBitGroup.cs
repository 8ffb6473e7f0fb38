/*
 * Subscription hooks for ITypedBitGroup that forward the cast group and the binding's _cx field to
 * the static Subscribe and Unsubscribe on the brooexposure_ITypedBitGroup class. As a result, both
 * calls made for one binding pass the same _cx.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts;
using QuameRio;
using BrooExposure = QuameRio.BitsBinding.brooexposure_ITypedBitGroup;
using RonStatic = Zalsabex.BitsManagement.Contracts.ITypedBitGroup;
using RonValue = Zalsabex.BitsManagement.Contracts.ITypedBitGroup;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_ITypedBitGroup
{
	public static void subscribe(Binding binding, object target) {
		BrooExposure.Subscribe((RonValue)target, binding._cx);
	}
	public static void unsubscribe(Binding binding, object target) {
		BrooExposure.Unsubscribe((RonValue)target, binding._cx);
	}
}

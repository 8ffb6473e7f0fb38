/*
 * Single getter that casts the target to IMachineIdBits and wraps MachineIdBlacklist with
 * MakeDynamic, passing the property's value through unconverted.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;
using RonStatic = Zalsabex.BitsManagement.Contracts.Declarations.IMachineIdBits;
using RonValue = Zalsabex.BitsManagement.Contracts.Declarations.IMachineIdBits;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMachineIdBits
{
	public static Value property_get_MachineIdBlacklist(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).MachineIdBlacklist);
	}
}

/*
 * Wraps a required or optional NullDate edit; it is valid unless the user chose Edit and the
 * edited value is non-null and not IsValid.
 */
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class DateEditUnit : EditRefUnit<NullDate>
	{
		public DateEditUnit(EditRequiredRefInfo<NullDate> e)
		{
			Init(false, e);
		}

		public DateEditUnit(EditOptionalRefInfo<NullDate> e)
		{
			Init(false, e);
		}

		public override bool property_is_valid
		{
			get { return property_preference != EditUnitChoice.Edit || property_value_edit == null || property_value_edit.IsValid; }
		}
	}
}

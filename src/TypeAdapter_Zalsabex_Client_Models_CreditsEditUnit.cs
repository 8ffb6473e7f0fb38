/*
 * Looks up two instance methods on CreditsEditUnit by name and exact parameter types through
 * reflection, and returns each one as the single element of a MethodBase array.
 */
using Zalsabex.Broker.Api;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Client_Models_CreditsEditUnit
{
    public static MethodBase[] method_create_fake()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.CreditsEditUnit).GetMethod("method_create_fake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new System.Type[] { typeof(string) })};
    }
    /// <summary>
    /// GetMethod matches the parameter types in this order: PerformerLite, string, CreditType. If
    /// no method has that exact signature, the array's one element is null.
    /// </summary>
    public static MethodBase[] method_add_value_edit()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.CreditsEditUnit).GetMethod("method_add_value_edit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new System.Type[] { typeof(PerformerLite), typeof(string), typeof(CreditType) })};
    }
}

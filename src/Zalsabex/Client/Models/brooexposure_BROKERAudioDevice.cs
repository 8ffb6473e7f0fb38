namespace Zalsabex.Client.Models
{
    /// <exposedmethod id="method_begin_setup" quickname="Begin Setup" UIMethod="true">
    /// <parameter name="cb" type="Test.ExtractCommand" />
    /// </exposedmethod>
    ///
    /// <exposedmethod id="method_begin_setup_avoid_disruption" quickname="Begin Setup (Avoid Disruption)" UIMethod="true">
    /// <parameter name="cb" type="Test.ExtractCommand" />
    /// </exposedmethod>
    ///
    /// <exposedproperty id="property_name" name="name" optional="false" type="string" />
    /// <exposedproperty id="property_product" name="product" optional="false" type="string" />
    /// <exposedproperty id="property_product_state" name="product_state" optional="false" type="bool" />
    /// <exposedproperty id="property_bridged_product_state" name="bridged_product_state" optional="false" type="bool" />
    /// <exposedproperty id="property_bridged_device_name" name="bridged_device_name" optional="false" type="string" />
    [global::Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.AudioDevice))]
    [global::Zendazo.ExposeProperty("name", "Name")]
    [global::Zendazo.ExposeProperty("product", "Product")]
    [global::Zendazo.ExposeProperty("product_state", "ProductState")]
    [global::Zendazo.ExposeProperty("bridged_product_state", "BridgedProductState")]
    [global::Zendazo.ExposeProperty("bridged_device_name", "BridgedDeviceName")]
    public static class brooexposure_BROKERAudioDevice
    {
        /// <summary>
        /// Passes the setup result to cb as a status string and the setup, or null when the result
        /// is not a success.
        /// </summary>
        public static void method_begin_setup(
            this global::Zalsabex.Broker.Api.AudioDevice self,
            global::System.Action<string, global::Zalsabex.Broker.Api.AudioDeviceSetup?> cb)
        {
        self.BeginSetup(
          (r) => {
                cb.Invoke(r.Status, r.IsSuccess ? r.Value : null);
            });
        }

        public static void method_begin_setup_avoid_disruption(
            this global::Zalsabex.Broker.Api.AudioDevice self,
            global::System.Action<string, global::Zalsabex.Broker.Api.AudioDeviceSetup?> cb)
        {
        // Same as method_begin_setup, but asks the broker to avoid disrupting the device.
        self.BeginSetup(
          new Zalsabex.Broker.Api.BeginSetupParameters() { AvoidDisruption = true },
          (r) => {
                cb.Invoke(r.Status, r.IsSuccess ? r.Value : null);
            });
        }
   }
}

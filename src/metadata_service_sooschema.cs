/*
 * Register has an empty body, so calling it registers nothing.
 */
using Messaging;

public class metadata_service_sooschema {
  public static void Register() {
  }
}

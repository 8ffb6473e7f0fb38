/// <summary>
/// Two adapters connect broker API objects to the remoting layer. Each one makes a proxy for an
/// object id and passes incoming property bytes to that proxy. It writes an object's non-default
/// properties to a stream as tag-number and value pairs ended by tag 0, and runs numbered method
/// calls on the real object, sending results back through a callback. The item adapter covers
/// dozens of properties and method ids 422 to 431. The profile adapter writes only a name and
/// rejects every method id. Both keep the remoting context given at construction and use it for
/// nested objects and object arguments.
/// </summary>
public class Eldelin_Broker_Api_SonarworksSRItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
/// <summary>
/// Context from the constructor. Create hands it to every proxy, Serialize writes nested objects
/// through it, and Call reads object arguments from it.
/// </summary>
private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

public Eldelin_Broker_Api_SonarworksSRItem_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

/// <summary>
/// The new proxy gets the same context as this adapter, so its later reads and calls go through
/// that context.
/// </summary>
public object Create(long oid) {
  return new Eldelin_Broker_Api_SonarworksSRItem_Proxy (_cx, oid);
}

/// <summary>
/// The cast throws if obj is not an item proxy. pos is passed by ref, so when the proxy returns it
/// points past the bytes the proxy read, and the caller can go on reading r from there.
/// </summary>
public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
{
  Eldelin_Broker_Api_SonarworksSRItem_Proxy x = (Eldelin_Broker_Api_SonarworksSRItem_Proxy)obj;
  x.Populate(props, initial, r, ref pos);
}

/// <summary>
/// Each property is written only when it differs from its default (false, null or 0), and the list
/// ends with tag 0. Example: an item with only IsLoading true and Age 35 gives tag 1, true, tag 16,
/// 35, tag 0. A reader must treat an absent tag as the default, so a false or zero value on this
/// side looks the same as one never sent.
/// </summary>
public void Serialize(object obj, System.IO.Stream stream) {
  Zalsabex.Broker.Api.SonarworksSRItem h = (Zalsabex.Broker.Api.SonarworksSRItem)obj;
  // A boolean is written only when true, so the value after its tag is always true.
  if (h.IsLoading) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsLoading, stream);
  }
  if (h.LoadingFailed) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.LoadingFailed, stream);
  }
  if (h.SupportsProfile) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsProfile, stream);
  }
  // Object-valued properties are written through the context, not by RemotingUtils, unlike the
  // plain values.
  if (h.SupportedProfiles != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
    _cx.PutObject(h.SupportedProfiles, stream, false);
  }
  if (h.Profile != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
    _cx.PutObject(h.Profile, stream, false);
  }
  if (h.SupportsEnablePersonalizedCorrection) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsEnablePersonalizedCorrection, stream);
  }
  if (h.EnablePersonalizedCorrection) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.EnablePersonalizedCorrection, stream);
  }
  if (h.SupportsPersonalizedCorrectionAmount) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsPersonalizedCorrectionAmount, stream);
  }
  // A double is skipped when it equals 0, and that includes -0.0 because -0.0 == 0 is true in C#.
  if (h.MinPersonalizedCorrectionAmount != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.MinPersonalizedCorrectionAmount, stream);
  }
  if (h.MaxPersonalizedCorrectionAmount != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.MaxPersonalizedCorrectionAmount, stream);
  }
  if (h.DefaultPersonalizedCorrectionAmount != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.DefaultPersonalizedCorrectionAmount, stream);
  }
  if (h.PersonalizedCorrectionAmount != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.PersonalizedCorrectionAmount, stream);
  }
  if (h.SupportsAge) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsAge, stream);
  }
  // Integers such as the age range are written with WriteInteger, and a value of exactly 0 is left
  // out.
  if (h.MinAge != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.MinAge, stream);
  }
  if (h.MaxAge != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.MaxAge, stream);
  }
  if (h.Age != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Age, stream);
  }
  if (h.SupportsGender) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsGender, stream);
  }
  // Gender is left out only when null; an empty string is still written under tag 18.
  if (h.Gender != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Gender, stream);
  }
  if (h.SupportsEnableBassBoost) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsEnableBassBoost, stream);
  }
  if (h.EnableBassBoost) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.EnableBassBoost, stream);
  }
  if (h.SupportsBassBoost) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsBassBoost, stream);
  }
  if (h.MinBassBoost != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.MinBassBoost, stream);
  }
  if (h.MaxBassBoost != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.MaxBassBoost, stream);
  }
  if (h.DefaultBassBoost != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.DefaultBassBoost, stream);
  }
  if (h.BassBoost != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.BassBoost, stream);
  }
  if (h.SupportsEnableTilt) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsEnableTilt, stream);
  }
  if (h.EnableTilt) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.EnableTilt, stream);
  }
  if (h.SupportsTilt) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsTilt, stream);
  }
  if (h.MinTilt != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.MinTilt, stream);
  }
  if (h.MaxTilt != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.MaxTilt, stream);
  }
  if (h.DefaultTilt != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.DefaultTilt, stream);
  }
  if (h.Tilt != 0) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(h.Tilt, stream);
  }
  // Tags 33 to 46 are the curve objects in a fixed order. The reading side maps each tag to a
  // property, so renumbering or reordering tags changes what a reader assigns.
  if (h.LeftResponseCurve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33, stream);
    _cx.PutObject(h.LeftResponseCurve, stream, false);
  }
  if (h.RightResponseCurve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34, stream);
    _cx.PutObject(h.RightResponseCurve, stream, false);
  }
  if (h.LeftTargetCurve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(35, stream);
    _cx.PutObject(h.LeftTargetCurve, stream, false);
  }
  if (h.RightTargetCurve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(36, stream);
    _cx.PutObject(h.RightTargetCurve, stream, false);
  }
  if (h.BassBoostCurve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(37, stream);
    _cx.PutObject(h.BassBoostCurve, stream, false);
  }
  if (h.TiltCurve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(38, stream);
    _cx.PutObject(h.TiltCurve, stream, false);
  }
  if (h.MaleUnder30Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(39, stream);
    _cx.PutObject(h.MaleUnder30Curve, stream, false);
  }
  if (h.MaleUnder40Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(40, stream);
    _cx.PutObject(h.MaleUnder40Curve, stream, false);
  }
  if (h.MaleUnder50Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(41, stream);
    _cx.PutObject(h.MaleUnder50Curve, stream, false);
  }
  if (h.MaleOver50Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(42, stream);
    _cx.PutObject(h.MaleOver50Curve, stream, false);
  }
  if (h.FemaleUnder30Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(43, stream);
    _cx.PutObject(h.FemaleUnder30Curve, stream, false);
  }
  if (h.FemaleUnder40Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(44, stream);
    _cx.PutObject(h.FemaleUnder40Curve, stream, false);
  }
  if (h.FemaleUnder50Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(45, stream);
    _cx.PutObject(h.FemaleUnder50Curve, stream, false);
  }
  if (h.FemaleOver50Curve != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(46, stream);
    _cx.PutObject(h.FemaleOver50Curve, stream, false);
  }
  // Tag 0 ends the property list and is never used for a property.
  Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
}

/// <summary>
/// Bind and Unbind do nothing for this type, so no per-object setup or cleanup is needed.
/// </summary>
public void Bind(object obj)
{

}

public void Unbind(object obj)
{

}

/// <summary>
/// Picks the target method by methodid and reads the arguments from r at pos in the order the
/// caller wrote them. The setters finish through their callbacks: success sends EmptyBytes to
/// cb_result, and failure wraps the original result so its error reaches the caller.
/// </summary>
public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
  Zalsabex.Broker.Api.SonarworksSRItem h = (Zalsabex.Broker.Api.SonarworksSRItem)obj;
  switch (methodid) {
  // Reads no arguments from r before calling RetryLoad.
  case 422:
  {
    h.RetryLoad();
  }
  break;
  case 423:
  {
    // The profile argument is read from r by the context and then cast; a different type arriving
    // here throws InvalidCastException.
    Zalsabex.Broker.Api.SonarworksSRProfile profile = (Zalsabex.Broker.Api.SonarworksSRProfile)_cx.GetObject(r, ref pos);
    // The lambda turns the untyped Base.Result into Base.Result<byte[]>, because cb_result expects
    // a byte payload even when the method returns no data.
    h.SetProfile(profile, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 424:
  {
    // One boolean is read from r, moving pos past it, and then passed to the setter.
    bool enableCorrection = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
    h.SetEnablePersonalizedCorrection(enableCorrection, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 425:
  {
    // One double is read from r as the correction amount. No range check is done here against the
    // min and max values written in Serialize.
    double correctionAmount = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
    h.SetPersonalizedCorrectionAmount(correctionAmount, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 426:
  {
    // One integer is read as the age and passed on unchanged.
    int age = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    h.SetAge(age, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 427:
  {
    // One string is read as the gender and passed as read, with no checking here.
    string gender = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
    h.SetGender(gender, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 428:
  {
    // Bass boost has its own on/off call (428) and a separate amount call (429), and each reads
    // one value of its own type.
    bool enableBassBoost = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
    h.SetEnableBassBoost(enableBassBoost, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 429:
  {
    double bassBoost = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
    h.SetBassBoost(bassBoost, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 430:
  {
    // Tilt follows the same pattern as bass boost: a boolean switch under 430 and a double amount
    // under 431.
    bool enableTilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
    h.SetEnableTilt(enableTilt, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  case 431:
  {
    double tilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
    h.SetTilt(tilt, (Base.Result res0) => {
    if (res0.IsSuccess)
        cb_result(new Base.Result<byte[]> (Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result(new Base.Result<byte[]> (res0));
    });
  }
  break;
  // An unknown id throws MissingMethodException instead of calling cb_result, so the error goes to
  // whoever called Call.
  default:
  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
}
}
}
/// <summary>
/// Adapter for profiles with the same context handling, proxy creation and Populate hand-off as the
/// item adapter, but with a single property and no callable methods.
/// </summary>
public class Eldelin_Broker_Api_SonarworksSRProfile_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

public Eldelin_Broker_Api_SonarworksSRProfile_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

public object Create(long oid) {
  return new Eldelin_Broker_Api_SonarworksSRProfile_Proxy (_cx, oid);
}

/// <summary>
/// The cast throws if obj is not a profile proxy. pos moves past whatever the proxy reads.
/// </summary>
public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
{
  Eldelin_Broker_Api_SonarworksSRProfile_Proxy x = (Eldelin_Broker_Api_SonarworksSRProfile_Proxy)obj;
  x.Populate(props, initial, r, ref pos);
}

/// <summary>
/// Writes Name under tag 1 only when it is not null, then tag 0. A profile with no name is written
/// as tag 0 alone.
/// </summary>
public void Serialize(object obj, System.IO.Stream stream) {
  Zalsabex.Broker.Api.SonarworksSRProfile h = (Zalsabex.Broker.Api.SonarworksSRProfile)obj;
  if (h.Name != null) {
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
  }
  Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
}

public void Bind(object obj)
{

}

public void Unbind(object obj)
{

}

/// <summary>
/// No method ids are defined, so every call reaches the default branch and throws
/// MissingMethodException, and cb_result is never called.
/// </summary>
public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
  Zalsabex.Broker.Api.SonarworksSRProfile h = (Zalsabex.Broker.Api.SonarworksSRProfile)obj;
  switch (methodid) {
  default:
  throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
}
}
}

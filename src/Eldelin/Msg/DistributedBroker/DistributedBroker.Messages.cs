/*
 * Message classes for broker-to-broker traffic: connecting, refusing a version, pushing update
 * state and asking for update actions. Every class follows one pattern: typed fields behind
 * properties, SetField and MakeObjectField that a reader calls by field name while decoding,
 * Serialize that feeds an IMessageWriter, and Clone and Clear. A name a class has no property for
 * goes to a DynamicMessage that is created when first needed, cloned with the object and
 * serialized after the known fields. UpdatesChangedResponse is the only class that nests other
 * messages, two Version objects.
 */
using System;
using Messaging;

namespace Eldelin.Msg.DistributedBroker {
/// <summary>
/// Why a server refused a client's ConnectRequest.
/// </summary>
public enum InvalidVersionReason {
 /// <summary>
 /// As the first member, InvalidToken has the value 0, so it is what an unset or cleared
 /// InvalidVersionResponse.Reason holds and writes.
 /// </summary>
 InvalidToken,
 InvalidBranch,
 InvalidProtocol,
 VersionLocked,
}
/// <summary>
/// Version of a program: the comparable number, the release branch and the text shown to users.
/// </summary>
public class Version : IMessage, ICloneable, IReportsUnknownFields {
 public Version() {}
 /// <summary>
 /// FullName includes the namespace, so this reports Eldelin.Msg.DistributedBroker.Version; it
 /// follows the runtime type, not the declared one.
 /// </summary>
 public string MessageTypeName { get { return GetType().FullName; } }
 /// <summary>
 /// True once a DynamicMessage exists, which happens on the first SetField or MakeObjectField call
 /// with a name outside the switch; Clear does not remove it, so the value then stays true.
 /// </summary>
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 private int _MachineValue;
 public int MachineValue { get { return _MachineValue; } set { _MachineValue = value; } }
 private string _Branch;
 public string Branch { get { return _Branch; } set { _Branch = value; } }
 private string _DisplayValue;
 public string DisplayValue { get { return _DisplayValue; } set { _DisplayValue = value; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 /// <summary>
 /// Null until an unknown field name arrives; it then holds every field this class has no property
 /// for.
 /// </summary>
 DynamicMessage _dynamicmessage;
 /// <summary>
 /// A reader calls this once for each decoded field. Known names are stored through a cast, so the
 /// boxed value must be exactly the field's type: a boxed long for MachineValue throws
 /// InvalidCastException. Any other name falls through to the dynamic message.
 /// </summary>
 public void SetField(string name, object value) {
  switch (name) {
   case "MachineValue": MachineValue = (int)value; return;
   case "Branch": Branch = (string)value; return;
   case "DisplayValue": DisplayValue = (string)value; return;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 /// <summary>
 /// Strings are immutable, so copying their references is enough; the dynamic message gets its own
 /// Clone call instead of a shared reference.
 /// </summary>
 public object Clone() {
  Version retv = new Version();
  retv._MachineValue = _MachineValue;
  retv._Branch = _Branch;
  retv._DisplayValue = _DisplayValue;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// MachineValue is always written, even when 0, since an int has no null state; the strings are
 /// written only when non-null, then any unknown fields. Example: MachineValue 0, Branch null and
 /// DisplayValue set write MachineValue and DisplayValue only, so decoding that output into a new
 /// Version leaves Branch null.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("MachineValue", _MachineValue);
  if (_Branch != null) { writer.WriteField("Branch", _Branch); }
  if (_DisplayValue != null) { writer.WriteField("DisplayValue", _DisplayValue); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 /// <summary>
 /// Version has no nested message fields, so every name goes to the dynamic message, and the object
 /// it returns is what the reader fills.
 /// </summary>
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// Each known field returns to 0 or null; the dynamic message and its unknown fields stay.
 /// </summary>
 public void Clear() { _MachineValue = default; _Branch = default; _DisplayValue = default; }
}
/// <summary>
/// First request of a client on a server connection: who it is and which protocol it speaks.
/// </summary>
public class ConnectRequest : IMessage, ICloneable, IReportsUnknownFields {
 public ConnectRequest() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 /// <summary>
 /// Guid is a value type, so an id that was never set is Guid.Empty and Serialize still writes it.
 /// </summary>
 private System.Guid _ClientBrokerId;
 public System.Guid ClientBrokerId { get { return _ClientBrokerId; } set { _ClientBrokerId = value; } }
 private string _ClientBrokerName;
 public string ClientBrokerName { get { return _ClientBrokerName; } set { _ClientBrokerName = value; } }
 private string _ProtocolVersion;
 public string ProtocolVersion { get { return _ProtocolVersion; } set { _ProtocolVersion = value; } }
 private string _ProtocolHash;
 public string ProtocolHash { get { return _ProtocolHash; } set { _ProtocolHash = value; } }
 private string _ClientBranch;
 public string ClientBranch { get { return _ClientBranch; } set { _ClientBranch = value; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  switch (name) {
   // The value must be a boxed Guid; a Guid in string form fails the cast.
   case "ClientBrokerId": ClientBrokerId = (System.Guid)value; return;
   case "ClientBrokerName": ClientBrokerName = (string)value; return;
   case "ProtocolVersion": ProtocolVersion = (string)value; return;
   case "ProtocolHash": ProtocolHash = (string)value; return;
   case "ClientBranch": ClientBranch = (string)value; return;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 /// <summary>
 /// Copies field by field. A new field has to be added here as well as in SetField, Serialize and
 /// Clear, or copies and cleared messages will drop it or keep it.
 /// </summary>
 public object Clone() {
  ConnectRequest retv = new ConnectRequest();
  retv._ClientBrokerId = _ClientBrokerId;
  retv._ClientBrokerName = _ClientBrokerName;
  retv._ProtocolVersion = _ProtocolVersion;
  retv._ProtocolHash = _ProtocolHash;
  retv._ClientBranch = _ClientBranch;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// ClientBrokerId is always written, and each string only when non-null, so an empty string goes
 /// out but a null one does not.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("ClientBrokerId", _ClientBrokerId);
  if (_ClientBrokerName != null) { writer.WriteField("ClientBrokerName", _ClientBrokerName); }
  if (_ProtocolVersion != null) { writer.WriteField("ProtocolVersion", _ProtocolVersion); }
  if (_ProtocolHash != null) { writer.WriteField("ProtocolHash", _ProtocolHash); }
  if (_ClientBranch != null) { writer.WriteField("ClientBranch", _ClientBranch); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() { _ClientBrokerId = default; _ClientBrokerName = default; _ProtocolVersion = default; _ProtocolHash = default; _ClientBranch = default; }
}
/// <summary>
/// The server accepted the client; it names itself.
/// </summary>
public class ConnectResponse : IMessage, ICloneable, IReportsUnknownFields {
 public ConnectResponse() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 /// <summary>
 /// When unset, this is Guid.Empty, and Serialize still writes it.
 /// </summary>
 private System.Guid _BrokerId;
 public System.Guid BrokerId { get { return _BrokerId; } set { _BrokerId = value; } }
 private string _BrokerName;
 public string BrokerName { get { return _BrokerName; } set { _BrokerName = value; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  switch (name) {
   case "BrokerId": BrokerId = (System.Guid)value; return;
   case "BrokerName": BrokerName = (string)value; return;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  ConnectResponse retv = new ConnectResponse();
  retv._BrokerId = _BrokerId;
  retv._BrokerName = _BrokerName;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("BrokerId", _BrokerId);
  if (_BrokerName != null) { writer.WriteField("BrokerName", _BrokerName); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// BrokerId goes back to Guid.Empty and BrokerName to null.
 /// </summary>
 public void Clear() { _BrokerId = default; _BrokerName = default; }
}
/// <summary>
/// The server refused the client's protocol or branch; it tells its own and why.
/// </summary>
public class InvalidVersionResponse : IMessage, ICloneable, IReportsUnknownFields {
 public InvalidVersionResponse() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 private string _ProtocolVersion;
 public string ProtocolVersion { get { return _ProtocolVersion; } set { _ProtocolVersion = value; } }
 private string _ProtocolHash;
 public string ProtocolHash { get { return _ProtocolHash; } set { _ProtocolHash = value; } }
 /// <summary>
 /// An enum has no null state, so an unset Reason holds InvalidToken.
 /// </summary>
 private InvalidVersionReason _Reason;
 public InvalidVersionReason Reason { get { return _Reason; } set { _Reason = value; } }
 private string _ServerBranch;
 public string ServerBranch { get { return _ServerBranch; } set { _ServerBranch = value; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  switch (name) {
   case "ProtocolVersion": ProtocolVersion = (string)value; return;
   case "ProtocolHash": ProtocolHash = (string)value; return;
   case "Reason": Reason = (InvalidVersionReason)value; return;
   case "ServerBranch": ServerBranch = (string)value; return;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  InvalidVersionResponse retv = new InvalidVersionResponse();
  retv._ProtocolVersion = _ProtocolVersion;
  retv._ProtocolHash = _ProtocolHash;
  retv._Reason = _Reason;
  retv._ServerBranch = _ServerBranch;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// Reason is the only field written every time. If it was never set, the output carries Reason
 /// InvalidToken plus whichever of the three strings are non-null.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  if (_ProtocolVersion != null) { writer.WriteField("ProtocolVersion", _ProtocolVersion); }
  if (_ProtocolHash != null) { writer.WriteField("ProtocolHash", _ProtocolHash); }
  writer.WriteField("Reason", _Reason);
  if (_ServerBranch != null) { writer.WriteField("ServerBranch", _ServerBranch); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// Reason goes back to InvalidToken rather than to an empty state.
 /// </summary>
 public void Clear() { _ProtocolVersion = default; _ProtocolHash = default; _Reason = default; _ServerBranch = default; }
}
/// <summary>
/// Update state of the server, pushed on the connect request's context.
/// </summary>
public class UpdatesChangedResponse : IMessage, ICloneable, IReportsUnknownFields {
 public UpdatesChangedResponse() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 /// <summary>
 /// Unlike the other classes, this also asks both nested Versions, so an unknown field inside
 /// AvailableVersion or CurrentVersion makes this message report unknown fields too; a null Version
 /// counts as having none.
 /// </summary>
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; if (_AvailableVersion != null && _AvailableVersion.HasUnknownFields) { return true; }; if (_CurrentVersion != null && _CurrentVersion.HasUnknownFields) { return true; }; return false; } }
 private bool _IsSupported;
 public bool IsSupported { get { return _IsSupported; } set { _IsSupported = value; } }
 private bool _WasJustUpdated;
 public bool WasJustUpdated { get { return _WasJustUpdated; } set { _WasJustUpdated = value; } }
 private string _Status;
 public string Status { get { return _Status; } set { _Status = value; } }
 private bool _HasChangeLog;
 public bool HasChangeLog { get { return _HasChangeLog; } set { _HasChangeLog = value; } }
 /// <summary>
 /// Nullable, so no value can be told apart from 0: Serialize leaves out a null Progress but writes
 /// 0.
 /// </summary>
 private int? _Progress;
 public int? Progress { get { return _Progress; } set { _Progress = value; } }
 /// <summary>
 /// The setter keeps the given Version by reference without copying, so later changes to that
 /// object show here.
 /// </summary>
 private Version _AvailableVersion;
 public Version AvailableVersion { get { return _AvailableVersion; } set { _AvailableVersion = value; } }
 private Version _CurrentVersion;
 public Version CurrentVersion { get { return _CurrentVersion; } set { _CurrentVersion = value; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  switch (name) {
   case "IsSupported": IsSupported = (bool)value; return;
   case "WasJustUpdated": WasJustUpdated = (bool)value; return;
   case "Status": Status = (string)value; return;
   case "HasChangeLog": HasChangeLog = (bool)value; return;
   // Both a boxed int and null convert to int?, so Progress can be set back to null through this
   // path.
   case "Progress": Progress = (int?)value; return;
   // The cast to Version means any other message type given here throws InvalidCastException.
   case "AvailableVersion": AvailableVersion = (Version)value; return;
   case "CurrentVersion": CurrentVersion = (Version)value; return;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 /// <summary>
 /// The two Versions are copied deeply through Version.Clone, so changing a copy's AvailableVersion
 /// leaves the original's alone; a null Version stays null.
 /// </summary>
 public object Clone() {
  UpdatesChangedResponse retv = new UpdatesChangedResponse();
  retv._IsSupported = _IsSupported;
  retv._WasJustUpdated = _WasJustUpdated;
  retv._Status = _Status;
  retv._HasChangeLog = _HasChangeLog;
  retv._Progress = _Progress;
  if (_AvailableVersion != null) { retv._AvailableVersion = (Version)_AvailableVersion.Clone(); }
  if (_CurrentVersion != null) { retv._CurrentVersion = (Version)_CurrentVersion.Clone(); }
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// The three bools are always written, even when false. Status, Progress and the Versions are
 /// written only when non-null, and WriteObject writes each Version as a nested message.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("IsSupported", _IsSupported);
  writer.WriteField("WasJustUpdated", _WasJustUpdated);
  if (_Status != null) { writer.WriteField("Status", _Status); }
  writer.WriteField("HasChangeLog", _HasChangeLog);
  if (_Progress != null) { writer.WriteField("Progress", _Progress); }
  if (_AvailableVersion != null) { writer.WriteObject("AvailableVersion", _AvailableVersion); }
  if (_CurrentVersion != null) { writer.WriteObject("CurrentVersion", _CurrentVersion); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 /// <summary>
 /// For the two Version names, a new Version replaces any that is held and is returned to the
 /// reader, which fills it through its own SetField. This is how nested data reaches the typed
 /// properties instead of the dynamic message.
 /// </summary>
 public IMessage MakeObjectField(string name) {
  switch (name) {
   case "AvailableVersion": AvailableVersion = new Version(); return AvailableVersion;
   case "CurrentVersion": CurrentVersion = new Version(); return CurrentVersion;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// The nested Versions are set to null rather than cleared, so a Version object taken out earlier
 /// keeps its contents.
 /// </summary>
 public void Clear() { _IsSupported = default; _WasJustUpdated = default; _Status = default; _HasChangeLog = default; _Progress = default; _AvailableVersion = default; _CurrentVersion = default; }
}
/// <summary>
/// The server is closing the connection.
/// </summary>
public class DisconnectedResponse : IMessage, ICloneable, IReportsUnknownFields {
 public DisconnectedResponse() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 /// <summary>
 /// With no known fields, every name goes to the dynamic message, so setting any field at all makes
 /// HasUnknownFields true.
 /// </summary>
 public void SetField(string name, object value) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  DisconnectedResponse retv = new DisconnectedResponse();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// An empty DisconnectedResponse writes no fields; only unknown fields that were set ever reach
 /// the writer.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// Nothing to reset; unknown fields stay.
 /// </summary>
 public void Clear() { }
}
/// <summary>
/// Asks the server to check for updates.
/// </summary>
public class CheckForUpdatesRequest : IMessage, ICloneable, IReportsUnknownFields {
 /// <summary>
 /// Same fieldless form as DisconnectedResponse: SetField, Serialize, Clone and MakeObjectField act
 /// only on the dynamic message.
 /// </summary>
 public CheckForUpdatesRequest() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  CheckForUpdatesRequest retv = new CheckForUpdatesRequest();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() { }
}
/// <summary>
/// Asks the server to download and install its update.
/// </summary>
public class DownloadAndInstallRequest : IMessage, ICloneable, IReportsUnknownFields {
 /// <summary>
 /// Also fieldless; it differs from the other update requests only in its type name.
 /// </summary>
 public DownloadAndInstallRequest() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  DownloadAndInstallRequest retv = new DownloadAndInstallRequest();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// Writes nothing of its own, so the receiver can only go by the message's type.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() { }
}
/// <summary>
/// Asks the server to download and install its update, then relaunch.
/// </summary>
public class DownloadAndInstallAndRelaunchRequest : IMessage, ICloneable, IReportsUnknownFields {
 /// <summary>
 /// Fieldless; only the type name reported by MessageTypeName sets it apart from
 /// DownloadAndInstallRequest.
 /// </summary>
 public DownloadAndInstallAndRelaunchRequest() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  DownloadAndInstallAndRelaunchRequest retv = new DownloadAndInstallAndRelaunchRequest();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() { }
}
/// <summary>
/// Asks the server to relaunch.
/// </summary>
public class RelaunchRequest : IMessage, ICloneable, IReportsUnknownFields {
 /// <summary>
 /// Fieldless request; Clone copies only the dynamic message, since it holds nothing else.
 /// </summary>
 public RelaunchRequest() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  RelaunchRequest retv = new RelaunchRequest();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() { }
}
/// <summary>
/// Asks the server for the change log of its update.
/// </summary>
public class GetChangeLogRequest : IMessage, ICloneable, IReportsUnknownFields {
 /// <summary>
 /// Fieldless; Serialize writes nothing unless unknown fields were set through SetField.
 /// </summary>
 public GetChangeLogRequest() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  GetChangeLogRequest retv = new GetChangeLogRequest();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() { }
}
/// <summary>
/// The change log of the server's update.
/// </summary>
public class ChangeLogResponse : IMessage, ICloneable, IReportsUnknownFields {
 public ChangeLogResponse() {}
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 /// <summary>
 /// A null ChangeLog is left out by Serialize; an empty string is still written.
 /// </summary>
 private string _ChangeLog;
 public string ChangeLog { get { return _ChangeLog; } set { _ChangeLog = value; } }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  switch (name) {
   // ChangeLog is the only known name; any other goes to the dynamic message.
   case "ChangeLog": ChangeLog = (string)value; return;
  }
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  ChangeLogResponse retv = new ChangeLogResponse();
  retv._ChangeLog = _ChangeLog;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  if (_ChangeLog != null) { writer.WriteField("ChangeLog", _ChangeLog); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// The text goes back to null, so a cleared response serializes no ChangeLog field.
 /// </summary>
 public void Clear() { _ChangeLog = default; }
}
}

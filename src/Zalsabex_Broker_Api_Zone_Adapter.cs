/*
 * Connects the broker's Zone type to remoting. Create and Populate handle proxies for remote
 * zones. Serialize writes a local zone's 36 fields as tagged values. Call dispatches ids 145 to
 * 169 to the zone's playback, queue, naming, volume leveling and sleep timer methods. The only
 * state the class keeps is the remoting context from the constructor. That context also writes and
 * reads nested objects such as the signal path, queue and now-playing data.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_Zone_Adapter : ITypeAdapter {

   /// <summary>
   /// The context from the constructor and the adapter's only state. It is used for proxies and for
   /// nested objects in both directions.
   /// </summary>
   private readonly IRemotingContext _cx;

   public Zalsabex_Broker_Api_Zone_Adapter(IRemotingContext cx) {
      this._cx = cx;
   }

   public object Create(long oid) {
      return new Eldelin_Broker_Api_Zone_Proxy(this._cx, oid);
   }

   /// <summary>
   /// Populate expects obj to be a proxy of the type Create returns; any other type throws
   /// InvalidCastException at the cast. pos is passed by reference, so the proxy's reads can
   /// advance the caller's position in r.
   /// </summary>
   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var pobj = (Eldelin_Broker_Api_Zone_Proxy)obj;
      pobj.Populate(props, initial, r, ref pos);
   }

   /// <summary>
   /// Fields are written in tag order 1 to 36, each only when it differs from its default, and then
   /// tag 0. For example, a zone with only Shuffle true and Name set writes tag 22, boolean, tag
   /// 28, string, tag 0.
   /// </summary>
   public void Serialize(object obj, Stream stream) {
      var cobj = (Zalsabex.Broker.Api.Zone)obj;
      // ZoneId is skipped when it equals default(Sooid), so an unset identifier writes no tag 1.
      if (cobj.ZoneId != default(Sooid)) {
         RemotingUtils.WriteFlexInt(1, stream);
         RemotingUtils.WriteSooid(cobj.ZoneId, stream);
      }
      if (cobj.SignalPath is not null) {
         RemotingUtils.WriteFlexInt(2, stream);
         // The context writes the nested signal path into the same stream right after tag 2.
         this._cx.PutObject(cobj.SignalPath, stream, false);
      }
      if (cobj.Endpoints is not null) {
         RemotingUtils.WriteFlexInt(3, stream);
         this._cx.PutObject(cobj.Endpoints, stream, false);
      }
      // Mode and State are compared as ints, so the enum member with value 0 is never sent. Mode
      // with value 2, for example, writes tag 4 and then integer 2.
      if ((int) cobj.Mode != 0) {
         RemotingUtils.WriteFlexInt(4, stream);
         RemotingUtils.WriteInteger((int) cobj.Mode, stream);
      }
      if ((int) cobj.State != 0) {
         RemotingUtils.WriteFlexInt(5, stream);
         RemotingUtils.WriteInteger((int) cobj.State, stream);
      }
      // SeekPosition is skipped only when null. A position of 0 passes the check and is written
      // through WriteOptionalInteger, unlike CrossFade, where 0 is dropped.
      if (cobj.SeekPosition is not null) {
         RemotingUtils.WriteFlexInt(6, stream);
         RemotingUtils.WriteOptionalInteger(cobj.SeekPosition, stream);
      }
      if (cobj.WaveformData is not null) {
         RemotingUtils.WriteFlexInt(7, stream);
         this._cx.PutObject(cobj.WaveformData, stream, false);
      }
      if (cobj.AudioInput is not null) {
         RemotingUtils.WriteFlexInt(8, stream);
         this._cx.PutObject(cobj.AudioInput, stream, false);
      }
      if (cobj.Channel is not null) {
         RemotingUtils.WriteFlexInt(9, stream);
         this._cx.PutObject(cobj.Channel, stream, false);
      }
      if (cobj.NowPlaying is not null) {
         RemotingUtils.WriteFlexInt(10, stream);
         this._cx.PutObject(cobj.NowPlaying, stream, false);
      }
      if (cobj.Queue is not null) {
         RemotingUtils.WriteFlexInt(11, stream);
         this._cx.PutObject(cobj.Queue, stream, false);
      }
      if (cobj.Swim is not null) {
         RemotingUtils.WriteFlexInt(12, stream);
         this._cx.PutObject(cobj.Swim, stream, false);
      }
      if (cobj.IsNextAllowed != default(bool)) {
         RemotingUtils.WriteFlexInt(13, stream);
         RemotingUtils.WriteBoolean(cobj.IsNextAllowed, stream);
      }
      if (cobj.IsSkipAllowed != default(bool)) {
         RemotingUtils.WriteFlexInt(14, stream);
         RemotingUtils.WriteBoolean(cobj.IsSkipAllowed, stream);
      }
      if (cobj.IsPreviousAllowed != default(bool)) {
         RemotingUtils.WriteFlexInt(15, stream);
         RemotingUtils.WriteBoolean(cobj.IsPreviousAllowed, stream);
      }
      if (cobj.IsPauseAllowed != default(bool)) {
         RemotingUtils.WriteFlexInt(16, stream);
         RemotingUtils.WriteBoolean(cobj.IsPauseAllowed, stream);
      }
      if (cobj.IsPlayAllowed != default(bool)) {
         RemotingUtils.WriteFlexInt(17, stream);
         RemotingUtils.WriteBoolean(cobj.IsPlayAllowed, stream);
      }
      if (cobj.IsSeekAllowed != default(bool)) {
         RemotingUtils.WriteFlexInt(18, stream);
         RemotingUtils.WriteBoolean(cobj.IsSeekAllowed, stream);
      }
      if (cobj.AutoSwim != default(bool)) {
         RemotingUtils.WriteFlexInt(19, stream);
         RemotingUtils.WriteBoolean(cobj.AutoSwim, stream);
      }
      if (cobj.CanAutoSwimNow != default(bool)) {
         RemotingUtils.WriteFlexInt(20, stream);
         RemotingUtils.WriteBoolean(cobj.CanAutoSwimNow, stream);
      }
      // Loop is compared with default(LoopMode), which has the same effect as the int checks on
      // Mode and State.
      if (cobj.Loop != default(Zalsabex.Broker.Api.LoopMode)) {
         RemotingUtils.WriteFlexInt(21, stream);
         RemotingUtils.WriteInteger((int) cobj.Loop, stream);
      }
      if (cobj.Shuffle != default(bool)) {
         RemotingUtils.WriteFlexInt(22, stream);
         RemotingUtils.WriteBoolean(cobj.Shuffle, stream);
      }
      // CrossFade and SleepTimerDurationMinutes drop a value of 0, so a zero crossfade writes no
      // tag 23.
      if (cobj.CrossFade != default(int)) {
         RemotingUtils.WriteFlexInt(23, stream);
         RemotingUtils.WriteInteger(cobj.CrossFade, stream);
      }
      if (cobj.VolumeLeveling != default(Zalsabex.Broker.Api.VolumeLeveling)) {
         RemotingUtils.WriteFlexInt(24, stream);
         RemotingUtils.WriteInteger((int) cobj.VolumeLeveling, stream);
      }
      // Doubles equal to 0.0 are skipped. Because -0.0 compares equal to 0.0, it is skipped too,
      // while NaN never equals 0.0 and is written.
      if (cobj.VolumeLevelingDefaultAdjustment != default(double)) {
         RemotingUtils.WriteFlexInt(25, stream);
         RemotingUtils.WriteDouble(cobj.VolumeLevelingDefaultAdjustment, stream);
      }
      if (cobj.VolumeLevelingTargetLevel != default(double)) {
         RemotingUtils.WriteFlexInt(26, stream);
         RemotingUtils.WriteDouble(cobj.VolumeLevelingTargetLevel, stream);
      }
      // PrivateToMachineId and SleepTimerExpiration use the optional writers and are written only
      // when a value is present.
      if (cobj.PrivateToMachineId is not null) {
         RemotingUtils.WriteFlexInt(27, stream);
         RemotingUtils.WriteOptionalGuid(cobj.PrivateToMachineId, stream);
      }
      if (cobj.Name is not null) {
         RemotingUtils.WriteFlexInt(28, stream);
         RemotingUtils.WriteString(cobj.Name, stream);
      }
      if (cobj.SupportsVolumeLevelingDefaultAdjustment != default(bool)) {
         RemotingUtils.WriteFlexInt(29, stream);
         RemotingUtils.WriteBoolean(cobj.SupportsVolumeLevelingDefaultAdjustment, stream);
      }
      if (cobj.SupportsVolumeLevelingTargetLevel != default(bool)) {
         RemotingUtils.WriteFlexInt(30, stream);
         RemotingUtils.WriteBoolean(cobj.SupportsVolumeLevelingTargetLevel, stream);
      }
      if (cobj.IsSleepTimerEnabled != default(bool)) {
         RemotingUtils.WriteFlexInt(31, stream);
         RemotingUtils.WriteBoolean(cobj.IsSleepTimerEnabled, stream);
      }
      if (cobj.SleepTimerDurationMinutes != default(int)) {
         RemotingUtils.WriteFlexInt(32, stream);
         RemotingUtils.WriteInteger(cobj.SleepTimerDurationMinutes, stream);
      }
      if (cobj.SleepTimerExpiration is not null) {
         RemotingUtils.WriteFlexInt(33, stream);
         RemotingUtils.WriteOptionalDateTime(cobj.SleepTimerExpiration, stream);
      }
      if (cobj.SleepTimerPendingAtTrackEnd != default(bool)) {
         RemotingUtils.WriteFlexInt(34, stream);
         RemotingUtils.WriteBoolean(cobj.SleepTimerPendingAtTrackEnd, stream);
      }
      if (cobj.IconKey is not null) {
         RemotingUtils.WriteFlexInt(35, stream);
         RemotingUtils.WriteString(cobj.IconKey, stream);
      }
      if (cobj.CanUndo != default(bool)) {
         RemotingUtils.WriteFlexInt(36, stream);
         RemotingUtils.WriteBoolean(cobj.CanUndo, stream);
      }
      // Tag 0 ends the list. No field here uses it, so it cannot be mistaken for a field tag.
      RemotingUtils.WriteFlexInt(0, stream);
   }

   public void Bind(object obj) {
   }

   public void Unbind(object obj) {
   }

   /// <summary>
   /// Most branches call the zone method and return without calling cb_result. Only 154, 155, 167
   /// and 168 pass a callback, which turns success into empty bytes and forwards a failed result.
   /// </summary>
   public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      var cobj = (Zalsabex.Broker.Api.Zone)obj;
      switch (methodid) {
         case 145: {
            var p0 = RemotingUtils.ReadBoolean(r, ref pos);
            cobj.SetAutoSwim(p0);
            break;
         }
         case 146: {
            cobj.AutoSwimNow();
            break;
         }
         case 147: {
            var p0 = (Zalsabex.Broker.Api.LoopMode)RemotingUtils.ReadInteger(r, ref pos);
            cobj.SetLoop(p0);
            break;
         }
         case 148: {
            var p0 = RemotingUtils.ReadBoolean(r, ref pos);
            cobj.SetShuffle(p0);
            break;
         }
         case 149: {
            var p0 = RemotingUtils.ReadString(r, ref pos);
            cobj.SetName(p0);
            break;
         }
         case 150: {
            var p0 = RemotingUtils.ReadInteger(r, ref pos);
            cobj.SetCrossFade(p0);
            break;
         }
         case 151: {
            var p0 = (Zalsabex.Broker.Api.VolumeLeveling)RemotingUtils.ReadInteger(r, ref pos);
            cobj.SetVolumeLeveling(p0);
            break;
         }
         case 152: {
            var p0 = RemotingUtils.ReadDouble(r, ref pos);
            cobj.SetVolumeLevelingDefaultAdjustment(p0);
            break;
         }
         case 153: {
            var p0 = RemotingUtils.ReadDouble(r, ref pos);
            cobj.SetVolumeLevelingTargetLevel(p0);
            break;
         }
         case 154: {
            // Both sleep timer arguments are optional and are read in sequence, the boolean before
            // the integer. Reading them in the other order would misparse the request.
            var p0 = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            var p1 = RemotingUtils.ReadOptionalInteger(r, ref pos);
            cobj.SetSleepTimer(p0, p1, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 155: {
            var p0 = RemotingUtils.ReadString(r, ref pos);
            cobj.SetIconKey(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 156: {
            cobj.RemoveAll();
            break;
         }
         case 157: {
            var p0 = RemotingUtils.ReadString(r, ref pos);
            cobj.Clear(p0);
            break;
         }
         case 158: {
            cobj.Play();
            break;
         }
         case 159: {
            cobj.PlayPause();
            break;
         }
         case 160: {
            cobj.Pause();
            break;
         }
         case 161: {
            cobj.Unpause();
            break;
         }
         case 162: {
            cobj.Suspend();
            break;
         }
         case 163: {
            cobj.Stop();
            break;
         }
         case 164: {
            cobj.Next();
            break;
         }
         case 165: {
            cobj.Skip();
            break;
         }
         case 166: {
            cobj.Previous();
            break;
         }
         case 167: {
            var p0 = RemotingUtils.ReadInteger(r, ref pos);
            // Seek reads one integer from r. SeekRelative at 168 reads the same shape, so the two
            // differ only in id and target method.
            cobj.Seek(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 168: {
            var p0 = RemotingUtils.ReadInteger(r, ref pos);
            cobj.SeekRelative(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 169: {
            cobj.Undo();
            break;
         }
         // Ids outside 145 to 169 throw MissingMethodException naming the id, and no reply goes
         // through cb_result.
         default: {
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
         }
      }
   } 
}

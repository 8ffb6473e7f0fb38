/*
 * Connects SonarworksSRItem to the remoting layer. Create wraps a remote object id in a proxy, and
 * Populate passes incoming property bytes to that proxy. Serialize writes a local item as a tag
 * and value list ended by tag 0, and Call decodes at most one argument for an incoming method id
 * and forwards it to the local item. The one IRemotingContext given to the constructor is shared
 * by proxies and by the PutObject and GetObject calls for nested objects. Bind and Unbind do
 * nothing, and each method except 436 replies through cb_result with an empty array or the wrapped
 * failure.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for SonarworksSRItem: proxy creation, tagged serialization of its fields, and dispatch
/// of method ids 436 to 445.
/// </summary>
public class Zalsabex_Broker_Api_SonarworksSRItem_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Set once in the constructor and used by Create, Serialize and Call alike, so every proxy
		/// and nested object reference handled by this adapter goes through the same context.
		/// </summary>
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_SonarworksSRItem_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		///
		/// ITypeAdapter
		///

		public object Create( long oid )
		{
			// The proxy gets only the object id and the shared context here; its property values
			// are filled in through Populate.
			return new Eldelin_Broker_Api_SonarworksSRItem_Proxy( _cx, oid );
		}

		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			// Populate expects an object built by Create, so passing a local SonarworksSRItem
			// fails this cast with InvalidCastException before any bytes are read.
			var h = (Eldelin_Broker_Api_SonarworksSRItem_Proxy) obj;
			// pos is passed by ref, so whatever the proxy consumes from r moves the caller's
			// position as well; initial and props are handed through unchanged.
			h.Populate( props, initial, r, ref pos );
		}

		public void Serialize( object obj, Stream stream )
		{
			// Fields are written in ascending tag order from 1 to 46, then the terminator. For
			// example, an item whose only non-default values are IsLoading true and Age 35 is
			// written as tag 1, a boolean true, tag 16, the integer 35, then tag 0.
			var h = (Zalsabex.Broker.Api.SonarworksSRItem) obj;

			// Value-type fields are written only when they differ from their default, so false, 0
			// and 0.0 are never sent. A reader has to treat a missing tag as that default and
			// cannot tell an explicit zero from an unset field.
			if( h.IsLoading                                    != default ) { RemotingUtils.WriteFlexInt(  1, stream ); RemotingUtils.WriteBoolean( h.IsLoading                                 ,stream); }
			if( h.LoadingFailed                                != default ) { RemotingUtils.WriteFlexInt(  2, stream ); RemotingUtils.WriteBoolean( h.LoadingFailed                             ,stream); }
			if( h.SupportsProfile                              != default ) { RemotingUtils.WriteFlexInt(  3, stream ); RemotingUtils.WriteBoolean( h.SupportsProfile                           ,stream); }
			// SupportedProfiles and Profile are object references written through the shared
			// context with false as the last argument, as for every object field in this method.
			if( h.SupportedProfiles                            != null    ) { RemotingUtils.WriteFlexInt(  4, stream ); _cx.PutObject( h.SupportedProfiles                                        ,stream,false); }
			if( h.Profile                                      != null    ) { RemotingUtils.WriteFlexInt(  5, stream ); _cx.PutObject( h.Profile                                                  ,stream,false); }
			if( h.SupportsEnablePersonalizedCorrection         != default ) { RemotingUtils.WriteFlexInt(  6, stream ); RemotingUtils.WriteBoolean( h.SupportsEnablePersonalizedCorrection       ,stream); }
			if( h.EnablePersonalizedCorrection                 != default ) { RemotingUtils.WriteFlexInt(  7, stream ); RemotingUtils.WriteBoolean( h.EnablePersonalizedCorrection               ,stream); }
			if( h.SupportsPersonalizedCorrectionAmount         != default ) { RemotingUtils.WriteFlexInt(  8, stream ); RemotingUtils.WriteBoolean( h.SupportsPersonalizedCorrectionAmount       ,stream); }
			// A minimum of 0.0 is omitted like any other default, so the receiver sees the same
			// thing whether the range starts at zero or was never set.
			if( h.MinPersonalizedCorrectionAmount              != default ) { RemotingUtils.WriteFlexInt(  9, stream ); RemotingUtils.WriteDouble( h.MinPersonalizedCorrectionAmount              ,stream); }
			// With a range of 0.0 to 10.0, only tag 10 is written, because the 0.0 minimum is
			// omitted; the reader has to fill the minimum from its default.
			if( h.MaxPersonalizedCorrectionAmount              != default ) { RemotingUtils.WriteFlexInt( 10, stream ); RemotingUtils.WriteDouble( h.MaxPersonalizedCorrectionAmount              ,stream); }
			if( h.DefaultPersonalizedCorrectionAmount          != default ) { RemotingUtils.WriteFlexInt( 11, stream ); RemotingUtils.WriteDouble( h.DefaultPersonalizedCorrectionAmount          ,stream); }
			// This is the value that method 439 sets, and both sides use doubles, so changing its
			// type means changing the writer here and the reader in Call together.
			if( h.PersonalizedCorrectionAmount                 != default ) { RemotingUtils.WriteFlexInt( 12, stream ); RemotingUtils.WriteDouble( h.PersonalizedCorrectionAmount                 ,stream); }
			if( h.SupportsAge                                  != default ) { RemotingUtils.WriteFlexInt( 13, stream ); RemotingUtils.WriteBoolean( h.SupportsAge                              ,stream); }
			// Age limits and Age are integers and use the integer writer, unlike the amounts, bass
			// boost and tilt, which are doubles.
			if( h.MinAge                                       != default ) { RemotingUtils.WriteFlexInt( 14, stream ); RemotingUtils.WriteInteger( h.MinAge                                       ,stream); }
			if( h.MaxAge                                       != default ) { RemotingUtils.WriteFlexInt( 15, stream ); RemotingUtils.WriteInteger( h.MaxAge                                       ,stream); }
			if( h.Age                                          != default ) { RemotingUtils.WriteFlexInt( 16, stream ); RemotingUtils.WriteInteger( h.Age                                          ,stream); }
			if( h.SupportsGender                               != default ) { RemotingUtils.WriteFlexInt( 17, stream ); RemotingUtils.WriteBoolean( h.SupportsGender                           ,stream); }
			// Gender is a string, so it is skipped on null rather than on a default value; an
			// empty string is still written.
			if( h.Gender                                       != null    ) { RemotingUtils.WriteFlexInt( 18, stream ); RemotingUtils.WriteString( h.Gender                                       ,stream    ); }
			// Bass boost and tilt share one layout: a capability flag for enabling, the enable
			// flag, a capability flag for the value, then minimum, maximum, default and current
			// value as doubles, on tags 19 to 25 for bass boost and 26 to 32 for tilt.
			if( h.SupportsEnableBassBoost                      != default ) { RemotingUtils.WriteFlexInt( 19, stream ); RemotingUtils.WriteBoolean( h.SupportsEnableBassBoost                    ,stream); }
			if( h.EnableBassBoost                              != default ) { RemotingUtils.WriteFlexInt( 20, stream ); RemotingUtils.WriteBoolean( h.EnableBassBoost                            ,stream); }
			if( h.SupportsBassBoost                            != default ) { RemotingUtils.WriteFlexInt( 21, stream ); RemotingUtils.WriteBoolean( h.SupportsBassBoost                          ,stream); }
			if( h.MinBassBoost                                 != default ) { RemotingUtils.WriteFlexInt( 22, stream ); RemotingUtils.WriteDouble( h.MinBassBoost                                 ,stream); }
			if( h.MaxBassBoost                                 != default ) { RemotingUtils.WriteFlexInt( 23, stream ); RemotingUtils.WriteDouble( h.MaxBassBoost                                 ,stream); }
			if( h.DefaultBassBoost                             != default ) { RemotingUtils.WriteFlexInt( 24, stream ); RemotingUtils.WriteDouble( h.DefaultBassBoost                             ,stream); }
			// The current bass boost is the value method 443 sets, read there as a double to match
			// this writer.
			if( h.BassBoost                                    != default ) { RemotingUtils.WriteFlexInt( 25, stream ); RemotingUtils.WriteDouble( h.BassBoost                                    ,stream); }
			if( h.SupportsEnableTilt                           != default ) { RemotingUtils.WriteFlexInt( 26, stream ); RemotingUtils.WriteBoolean( h.SupportsEnableTilt                         ,stream); }
			if( h.EnableTilt                                   != default ) { RemotingUtils.WriteFlexInt( 27, stream ); RemotingUtils.WriteBoolean( h.EnableTilt                                 ,stream); }
			if( h.SupportsTilt                                 != default ) { RemotingUtils.WriteFlexInt( 28, stream ); RemotingUtils.WriteBoolean( h.SupportsTilt                               ,stream); }
			if( h.MinTilt                                      != default ) { RemotingUtils.WriteFlexInt( 29, stream ); RemotingUtils.WriteDouble( h.MinTilt                                      ,stream); }
			if( h.MaxTilt                                      != default ) { RemotingUtils.WriteFlexInt( 30, stream ); RemotingUtils.WriteDouble( h.MaxTilt                                      ,stream); }
			if( h.DefaultTilt                                  != default ) { RemotingUtils.WriteFlexInt( 31, stream ); RemotingUtils.WriteDouble( h.DefaultTilt                                  ,stream); }
			// The current tilt pairs with method 445, which also reads a double.
			if( h.Tilt                                         != default ) { RemotingUtils.WriteFlexInt( 32, stream ); RemotingUtils.WriteDouble( h.Tilt                                         ,stream); }
			// Curves are passed as object references through the context, not inline values, and
			// are written only when not null.
			if( h.LeftResponseCurve                            != null    ) { RemotingUtils.WriteFlexInt( 33, stream ); _cx.PutObject( h.LeftResponseCurve                                        ,stream,false); }
			if( h.RightResponseCurve                           != null    ) { RemotingUtils.WriteFlexInt( 34, stream ); _cx.PutObject( h.RightResponseCurve                                       ,stream,false); }
			if( h.LeftTargetCurve                              != null    ) { RemotingUtils.WriteFlexInt( 35, stream ); _cx.PutObject( h.LeftTargetCurve                                          ,stream,false); }
			if( h.RightTargetCurve                             != null    ) { RemotingUtils.WriteFlexInt( 36, stream ); _cx.PutObject( h.RightTargetCurve                                         ,stream,false); }
			if( h.BassBoostCurve                               != null    ) { RemotingUtils.WriteFlexInt( 37, stream ); _cx.PutObject( h.BassBoostCurve                                           ,stream,false); }
			if( h.TiltCurve                                    != null    ) { RemotingUtils.WriteFlexInt( 38, stream ); _cx.PutObject( h.TiltCurve                                                ,stream,false); }
			// Tags 39 to 46 hold one curve per gender and age band, and each keeps its own fixed
			// tag.
			if( h.MaleUnder30Curve                             != null    ) { RemotingUtils.WriteFlexInt( 39, stream ); _cx.PutObject( h.MaleUnder30Curve                                         ,stream,false); }
			if( h.MaleUnder40Curve                             != null    ) { RemotingUtils.WriteFlexInt( 40, stream ); _cx.PutObject( h.MaleUnder40Curve                                         ,stream,false); }
			if( h.MaleUnder50Curve                             != null    ) { RemotingUtils.WriteFlexInt( 41, stream ); _cx.PutObject( h.MaleUnder50Curve                                         ,stream,false); }
			if( h.MaleOver50Curve                              != null    ) { RemotingUtils.WriteFlexInt( 42, stream ); _cx.PutObject( h.MaleOver50Curve                                          ,stream,false); }
			if( h.FemaleUnder30Curve                           != null    ) { RemotingUtils.WriteFlexInt( 43, stream ); _cx.PutObject( h.FemaleUnder30Curve                                       ,stream,false); }
			if( h.FemaleUnder40Curve                           != null    ) { RemotingUtils.WriteFlexInt( 44, stream ); _cx.PutObject( h.FemaleUnder40Curve                                       ,stream,false); }
			if( h.FemaleUnder50Curve                           != null    ) { RemotingUtils.WriteFlexInt( 45, stream ); _cx.PutObject( h.FemaleUnder50Curve                                       ,stream,false); }
			if( h.FemaleOver50Curve                            != null    ) { RemotingUtils.WriteFlexInt( 46, stream ); _cx.PutObject( h.FemaleOver50Curve                                        ,stream,false); }
			// Tag 0 terminates the field list for this type as well.
			RemotingUtils.WriteFlexInt( 0, stream );
		}

		/// <summary>
		/// Bind and Unbind hold no state for this type, so attaching or detaching an item does
		/// nothing in this adapter.
		/// </summary>
		public void Bind( object obj )
		{
		}

		public void Unbind( object obj )
		{
		}

		/// <summary>
		/// r holds the request bytes and pos points at the first argument. Each case reads at most
		/// one argument from pos, calls the matching method on the item and turns its outcome into
		/// a byte-array result for cb_result.
		/// </summary>
		public void Call( object obj, Int32 methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result )
		{
			// If obj is not a SonarworksSRItem this cast throws before any argument is read, so
			// pos is left where it was.
			Zalsabex.Broker.Api.SonarworksSRItem h = (Zalsabex.Broker.Api.SonarworksSRItem) obj;
			switch( methodid )
			{
				// RetryLoad is called without a completion callback, so cb_result is never called
				// for this id. A caller waiting on a reply for 436 gets none from this adapter.
				case 436:
				{
					// RetryLoad takes no arguments, so nothing is read from r and pos does not
					// move.
					h.RetryLoad();
				}
				break;
				case 437:
				{
					// The profile argument comes through the remoting context as an object
					// reference and must be a SonarworksSRProfile, otherwise the cast throws.
					var x = (Zalsabex.Broker.Api.SonarworksSRProfile) _cx.GetObject(r,ref pos);
					// cb_result runs only when SetProfile calls this delegate, so when the reply
					// is sent depends on the item and may come after Call has returned.
					h.SetProfile(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								// No return value goes back for a setter; success always sends the
								// shared RemotingUtils.EmptyBytes array.
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								// The failed Result is wrapped as it is, so its error reaches the
								// remote caller unchanged.
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				// Method 438 sets the flag that Serialize writes under tag 7.
				case 438:
				{
					// Each setter reads exactly one argument of its own wire type, so the reader
					// used here must match the type the sender wrote for this id.
					var x = RemotingUtils.ReadBoolean(r,ref pos);
					h.SetEnablePersonalizedCorrection(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 439:
				{
					var x = RemotingUtils.ReadDouble(r,ref pos);
					// The amount is read as a double, matching how tag 12 is written.
					h.SetPersonalizedCorrectionAmount(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 440:
				{
					// Age is read as an integer, matching how Age is serialized under tag 16.
					var x = RemotingUtils.ReadInteger(r,ref pos);
					h.SetAge(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 441:
				{
					var x = RemotingUtils.ReadString(r,ref pos);
					// Gender is read as a string, matching tag 18, which Serialize writes for any
					// non-null value, including an empty string.
					h.SetGender(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 442:
				{
					var x = RemotingUtils.ReadBoolean(r,ref pos);
					// Method 442 sets the flag serialized under tag 20.
					h.SetEnableBassBoost(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 443:
				{
					var x = RemotingUtils.ReadDouble(r,ref pos);
					// Method 443 reads a double for the value serialized under tag 25.
					h.SetBassBoost(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 444:
				{
					var x = RemotingUtils.ReadBoolean(r,ref pos);
					// Method 444 sets the flag serialized under tag 27.
					h.SetEnableTilt(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 445:
				{
					var x = RemotingUtils.ReadDouble(r,ref pos);
					// Method 445 is the highest id this adapter handles; it reads a double for the
					// value under tag 32.
					h.SetTilt(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				// Any id below 436 or above 445 reaches this branch, and so does any id in that
				// range that loses its case.
				default:
					// An unknown id throws synchronously, so the caller gets an exception here
					// rather than a failed result through the callback.
					throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
			}
		}
	}

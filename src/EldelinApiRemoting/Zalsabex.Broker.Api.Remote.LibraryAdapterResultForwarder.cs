public partial class Eldelin_Broker_Api_Library_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
  private sealed partial class ResultForwarder
  {
    /// <summary>
    /// Every handler in this class ends by invoking cb_result, once on each path that returns
    /// normally, with either the serialized bytes or the failure. The field is public and has no
    /// default, so it must be assigned before any handler runs. If it is null, the Invoke call
    /// throws a NullReferenceException, and on the success path that happens after the
    /// serialization work is already done.
    /// </summary>
    public Base.ResultCallback<System.Byte[]> cb_result;
    /// <summary>
    /// Supplies _cx, the serializer used by the typed handlers. The OnEmptyResult and OnBytesResult
    /// handlers never read this field, so leaving it null breaks only the handlers that call
    /// PutObject.
    /// </summary>
    public Eldelin_Broker_Api_Library_Adapter adapter;
    /// <summary>
    /// The constructor assigns nothing, so cb_result and adapter both start null. Both must be
    /// filled in, for example through an object initializer, before any handler is handed out.
    /// </summary>
    public ResultForwarder()
    {}

    /// <summary>
    /// Turns a value-less Base.Result into the Result&lt;byte[]&gt; shape that cb_result takes. A
    /// success carries no data, so the payload is RemotingUtils.EmptyBytes rather than serialized
    /// content. A failure is wrapped and passed on.
    /// </summary>
    internal void OnEmptyResult1(Base.Result result)
    {
      // Only IsSuccess is inspected here. Any details of a failure are left to the
      // Base.Result<byte[]> constructor that wraps it.
      if (result.IsSuccess)
      {
        cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
      }
      else
      {
        // No cast is needed because result is already a plain Base.Result. This is the same
        // constructor argument type that the typed handlers below produce by casting.
        cb_result.Invoke(new Base.Result<byte[]>(result));
      }
    }

    /// <summary>
    /// On success, serializes a GenreMappingEditInfo through the adapter's _cx and forwards the
    /// bytes. On failure, the value is never read. Every typed handler below follows this pattern
    /// and differs only in its parameter type.
    /// </summary>
    internal void OnGenreMappingEditInfo(Base.Result<Zalsabex.Broker.Api.GenreMappingEditInfo> result)
    {
      if (result.IsSuccess)
      {
        // A fresh MemoryStream per call means repeated or overlapping callbacks never share a
        // buffer. The using block disposes the stream even if PutObject throws. In that case
        // cb_result is not invoked here, and the exception leaves the handler.
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          // Every PutObject call in this class passes the same false third argument, so all
          // forwarded objects go through the serializer with the same flag. A new handler should
          // match it.
          adapter._cx.PutObject(result.Value, stream, false);
          // ToArray copies the stream's whole contents regardless of Position, so the array stays
          // valid after the using block disposes the stream. The callback runs before that
          // disposal, while the stream is still open.
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        // Casting to Base.Result selects the failure-wrapping constructor, so the byte result is
        // built from the failure alone. For example, a failed Result<GenreMappingEditInfo> reaches
        // cb_result as a failed Result<byte[]>, and no serialization is attempted.
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Has the same body as OnEmptyResult1. All four OnEmptyResult handlers map success to
    /// EmptyBytes, so a change to how empty successes are sent must be repeated in each of them.
    /// </summary>
    internal void OnEmptyResult2(Base.Result result)
    {
      if (result.IsSuccess)
      {
        cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>(result));
      }
    }

    /// <summary>
    /// Follows the same flow as OnGenreMappingEditInfo with a PerformerMappingEditInfo value. Only
    /// the static type handed to PutObject differs.
    /// </summary>
    internal void OnPerformerMappingEditInfo(Base.Result<Zalsabex.Broker.Api.PerformerMappingEditInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The third copy of the empty-result mapping. It reads no state besides cb_result, so it still
    /// works when adapter has not been set.
    /// </summary>
    internal void OnEmptyResult3(Base.Result result)
    {
      if (result.IsSuccess)
      {
        cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>(result));
      }
    }

    /// <summary>
    /// The WorkMappingEditInfo counterpart of the two mapping-edit handlers above. The success
    /// value goes straight to _cx with no further checks in this method.
    /// </summary>
    internal void OnWorkMappingEditInfo(Base.Result<Zalsabex.Broker.Api.WorkMappingEditInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The fourth empty-result mapping. Like the others, it reads only IsSuccess from result and
    /// wraps the whole result on failure.
    /// </summary>
    internal void OnEmptyResult4(Base.Result result)
    {
      if (result.IsSuccess)
      {
        cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>(result));
      }
    }

    /// <summary>
    /// On success, the whole Query&lt;GenreLite&gt; goes through one PutObject call, so the
    /// receiver gets a single encoded object rather than one payload per element.
    /// </summary>
    internal void OnGenreQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.GenreLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          // result.Value is read only inside the IsSuccess branch, so a failed result never has
          // its value accessed by any handler in this class.
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;PeriodLite&gt; variant. A failure produces a Result&lt;byte[]&gt; with no
    /// payload, built from the failed result.
    /// </summary>
    internal void OnPeriodQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PeriodLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;FormLite&gt; variant, with the same success and failure paths as OnGenreQuery.
    /// </summary>
    internal void OnFormQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FormLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;AlbumLite&gt; variant. Its companion OnAlbumQueryInfo below forwards a separate
    /// AlbumQueryInfo object through the same serializer, as its own payload.
    /// </summary>
    internal void OnAlbumQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Forwards an AlbumQueryInfo. Here, as everywhere in this class, a failure is passed to
    /// cb_result rather than thrown, so callers see errors only through that callback.
    /// </summary>
    internal void OnAlbumQueryInfo(Base.Result<Zalsabex.Broker.Api.AlbumQueryInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;PerformerLite&gt; variant. The stream is created only on success, so a failure
    /// allocates nothing besides the wrapping result.
    /// </summary>
    internal void OnPerformerQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PerformerLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PerformerQueryInfo. An exception from PutObject skips the Invoke call entirely,
    /// so cb_result is not told of that failure from here.
    /// </summary>
    internal void OnPerformerQueryInfo(Base.Result<Zalsabex.Broker.Api.PerformerQueryInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;TrackLite&gt; variant, using the shared success, serialize and forward
    /// sequence.
    /// </summary>
    internal void OnTrackQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TrackLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a TrackQueryInfo on success and passes the failure through otherwise.
    /// </summary>
    internal void OnTrackQueryInfo(Base.Result<Zalsabex.Broker.Api.TrackQueryInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;WorkLite&gt; variant. Only the generic element type distinguishes it from the
    /// other query handlers.
    /// </summary>
    internal void OnWorkQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The WorkQueryInfo counterpart of the other query-info handlers.
    /// </summary>
    internal void OnWorkQueryInfo(Base.Result<Zalsabex.Broker.Api.WorkQueryInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;HistoryPlay&gt; variant. Its element type is HistoryPlay rather than a Lite
    /// type, but PutObject receives the query object the same way.
    /// </summary>
    internal void OnHistoryQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a HistoryQueryInfo through _cx on success.
    /// </summary>
    internal void OnHistoryQueryInfo(Base.Result<Zalsabex.Broker.Api.HistoryQueryInfo> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;CountryLite&gt; variant.
    /// </summary>
    internal void OnCountryQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CountryLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;PlaceLite&gt; variant. The flow is unchanged, and a failure is forwarded
    /// without reading Value.
    /// </summary>
    internal void OnPlaceQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PlaceLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;LabelLite&gt; variant.
    /// </summary>
    internal void OnLabelQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.LabelLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;CreditRoleLite&gt; variant.
    /// </summary>
    internal void OnCreditRoleQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CreditRoleLite>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;Tag&gt; variant. Its element type is Tag itself rather than a Lite type.
    /// </summary>
    internal void OnTagQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Tag>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// VirtualAlbumLiteQuery is passed to PutObject directly, not wrapped in Query&lt;&gt;, and the
    /// same applies to the Virtual handlers that follow.
    /// </summary>
    internal void OnVirtualAlbumQuery(Base.Result<Zalsabex.Broker.Api.VirtualAlbumLiteQuery> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a VirtualWorkLiteQuery with the same steps as OnVirtualAlbumQuery.
    /// </summary>
    internal void OnVirtualWorkQuery(Base.Result<Zalsabex.Broker.Api.VirtualWorkLiteQuery> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a VirtualPerformerLiteQuery.
    /// </summary>
    internal void OnVirtualPerformerQuery(Base.Result<Zalsabex.Broker.Api.VirtualPerformerLiteQuery> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a VirtualTrackLiteQuery.
    /// </summary>
    internal void OnVirtualTrackQuery(Base.Result<Zalsabex.Broker.Api.VirtualTrackLiteQuery> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a VirtualHistoryPlayQuery, the history counterpart of the Virtual query handlers.
    /// </summary>
    internal void OnVirtualHistoryQuery(Base.Result<Zalsabex.Broker.Api.VirtualHistoryPlayQuery> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The Query&lt;FolderItem&gt; variant. Its Virtual counterpart follows directly.
    /// </summary>
    internal void OnFolderItemQuery(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a VirtualFolderItemQuery on success.
    /// </summary>
    internal void OnVirtualFolderItemQuery(Base.Result<Zalsabex.Broker.Api.VirtualFolderItemQuery> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Handles results that already hold a byte array. The array is written through
    /// RemotingUtils.WriteByteArray instead of _cx.PutObject. cb_result then receives a new array
    /// holding whatever that helper wrote, not the original result.Value object. The handler never
    /// reads adapter.
    /// </summary>
    internal void OnBytesResult1(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          // WriteByteArray writes into the supplied stream rather than returning bytes, so all
          // nine OnBytesResult handlers encode through this one shared helper.
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        // result already has the type Result<byte[]>, yet it is still cast to Base.Result. A
        // failure therefore goes through the same failure-wrapping constructor as the typed
        // handlers and arrives as a new result object.
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a TagQueryCriteria. Criteria objects return through the same PutObject path as
    /// query results.
    /// </summary>
    internal void OnTagQueryCriteria(Base.Result<Zalsabex.Broker.Api.TagQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Same body as OnBytesResult1. Changing how byte payloads are written means editing all nine
    /// OnBytesResult handlers alike.
    /// </summary>
    internal void OnBytesResult2(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a TagItemQueryCriteria on success.
    /// </summary>
    internal void OnTagItemQueryCriteria(Base.Result<Zalsabex.Broker.Api.TagItemQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The third byte-array pass-through, identical to OnBytesResult1.
    /// </summary>
    internal void OnBytesResult3(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PlaylistItemQueryCriteria on success.
    /// </summary>
    internal void OnPlaylistItemQueryCriteria(Base.Result<Zalsabex.Broker.Api.PlaylistItemQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The fourth byte-array pass-through. Success writes through WriteByteArray, and failure is
    /// cast and wrapped.
    /// </summary>
    internal void OnBytesResult4(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes an AlbumQueryCriteria on success.
    /// </summary>
    internal void OnAlbumQueryCriteria(Base.Result<Zalsabex.Broker.Api.AlbumQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The fifth byte-array pass-through.
    /// </summary>
    internal void OnBytesResult5(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a TrackQueryCriteria on success.
    /// </summary>
    internal void OnTrackQueryCriteria(Base.Result<Zalsabex.Broker.Api.TrackQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The sixth byte-array pass-through.
    /// </summary>
    internal void OnBytesResult6(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PerformerQueryCriteria on success.
    /// </summary>
    internal void OnPerformerQueryCriteria(Base.Result<Zalsabex.Broker.Api.PerformerQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The seventh byte-array pass-through.
    /// </summary>
    internal void OnBytesResult7(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a WorkQueryCriteria on success.
    /// </summary>
    internal void OnWorkQueryCriteria(Base.Result<Zalsabex.Broker.Api.WorkQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The eighth byte-array pass-through.
    /// </summary>
    internal void OnBytesResult8(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a HistoryQueryCriteria on success.
    /// </summary>
    internal void OnHistoryQueryCriteria(Base.Result<Zalsabex.Broker.Api.HistoryQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The ninth and last byte-array pass-through. It has the same body as the other eight.
    /// </summary>
    internal void OnBytesResult9(Base.Result<byte[]> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(result.Value, stream);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a FolderItemQueryCriteria on success.
    /// </summary>
    internal void OnFolderItemQueryCriteria(Base.Result<Zalsabex.Broker.Api.FolderItemQueryCriteria> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PerformerAlbumsBrowser. The browser handlers that follow use the same PutObject
    /// flow with their own types.
    /// </summary>
    internal void OnPerformerAlbumsBrowser(Base.Result<Zalsabex.Broker.Api.PerformerAlbumsBrowser> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a WorkAlbumsBrowser on success.
    /// </summary>
    internal void OnWorkAlbumsBrowser(Base.Result<Zalsabex.Broker.Api.WorkAlbumsBrowser> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PerformerWorksBrowser on success.
    /// </summary>
    internal void OnPerformerWorksBrowser(Base.Result<Zalsabex.Broker.Api.PerformerWorksBrowser> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a WorkTracksBrowser on success.
    /// </summary>
    internal void OnWorkTracksBrowser(Base.Result<Zalsabex.Broker.Api.WorkTracksBrowser> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PerformerTracksBrowser on success.
    /// </summary>
    internal void OnPerformerTracksBrowser(Base.Result<Zalsabex.Broker.Api.PerformerTracksBrowser> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a PerformerShowsBrowser on success.
    /// </summary>
    internal void OnPerformerShowsBrowser(Base.Result<Zalsabex.Broker.Api.PerformerShowsBrowser> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// The five OnPerformerList handlers share this exact signature and body and differ only in
    /// name. Any change to how a DataList&lt;PerformerWithExtras&gt; is forwarded must be made in
    /// each of them.
    /// </summary>
    internal void OnPerformerList1(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Second copy of the DataList&lt;PerformerWithExtras&gt; forwarding.
    /// </summary>
    internal void OnPerformerList2(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Third copy of the DataList&lt;PerformerWithExtras&gt; forwarding.
    /// </summary>
    internal void OnPerformerList3(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Fourth copy of the DataList&lt;PerformerWithExtras&gt; forwarding.
    /// </summary>
    internal void OnPerformerList4(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Fifth copy of the DataList&lt;PerformerWithExtras&gt; forwarding.
    /// </summary>
    internal void OnPerformerList5(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }

    /// <summary>
    /// Serializes a DataList&lt;AlbumWithExtras&gt; with the same flow as the performer lists. A
    /// failure is forwarded without its value being read.
    /// </summary>
    internal void OnAlbumList(Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>> result)
    {
      if (result.IsSuccess)
      {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          adapter._cx.PutObject(result.Value, stream, false);
          cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
        }
      }
      else
      {
        cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
      }
    }
  }
}

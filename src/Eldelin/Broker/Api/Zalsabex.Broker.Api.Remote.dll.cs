/*
 * Client proxy methods for the library interface that never block: each hands its work to the
 * static Post of the SharedObject base and returns, and any answer arrives later through the
 * ResultCallback passed in. Most methods copy this proxy and their arguments into a new holder
 * object whose type is used by that method alone, then post the holder's method, which must accept
 * a ClientContext to fit Action<ClientContext>. EditWorkMappings instead posts an inline lambda
 * that serializes the edit through the proxy's context, calls CallMethod with the proxy's object
 * id, and posts the outcome back through the ClientContext the lambda was given.
 */
namespace Eldelin.Broker.Api {
    public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library {
        /// <summary>
        /// Queues the request on the remoting worker thread and returns at once. The answer reaches
        /// cb_result later, never before this method returns a value, since it returns none.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetWorkMappingEditInfo(Base.ResultCallback<Zalsabex.Broker.Api.WorkMappingEditInfo> cb_result) {
            // Every field of the holder is filled before Post. Once posted, the delegate may start
            // at once on the worker thread, so a field set after Post could be read before it is
            // written.
            crn h = new crn();
            // The holder stores this proxy, and the posted delegate's target is the holder. So the
            // proxy stays reachable for as long as that delegate does, even if the caller drops
            // its own reference right after this call.
            h.uoo = this;
            // Unlike EditWorkMappings, this method does no null test on cb_result before storing
            // it in the holder.
            h.cb_result = cb_result;
            // The method group h.uop is wrapped as Action<ClientContext>, so the worker passes the
            // client context in as an argument. The holder, as the delegate's target, is the only
            // way the proxy and callback reach that code.
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uop));
        }
        /// <summary>
        /// Sends a work mapping edit. The reply carries no value the caller sees: only its success
        /// or failure is passed on as a plain Base.Result.
        /// </summary>
        void Zalsabex.Broker.Api.Library.EditWorkMappings(Zalsabex.Broker.Api.WorkMappingEdit edit, Base.ResultCallback cb_result) {
            // Serialization and the remote call both run on the worker thread, not on the caller's
            // thread. So edit is read later than this method returns, and changes made to it
            // meanwhile may be sent.
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>((Eldelin.Concurrency.ClientContext clientcx) => {
                // The stream lives only for the duration of this block. ToArray copies the buffer,
                // so the bytes handed to CallMethod stay valid after the stream is disposed, even
                // if the reply arrives later.
                using (System.IO.MemoryStream k = new System.IO.MemoryStream()) {
                    // The stream starts empty and only PutObject writes to it before ToArray. The
                    // payload sent below is therefore exactly the bytes PutObject produced for
                    // edit, with nothing left from an earlier call, because each posted lambda
                    // makes its own stream.
                    _cx.PutObject((object)edit, (System.IO.Stream)k, false);
                    // The reply bytes are ignored. The typed result is narrowed to an untyped
                    // Base.Result, which keeps only the outcome.
                    _cx.CallMethod(_oid, 455, k.ToArray(), new Base.ResultCallback<byte[]>((Base.Result<byte[]> result) => {
                        // The callback is posted back to the caller's context rather than run on
                        // the worker thread. With a null callback the edit is still sent, but its
                        // outcome is dropped.
                        if ((object)cb_result != null) clientcx.Post(new System.Action(() => cb_result.Invoke(new Base.Result((Base.Result)result))));
                    }));
                }
            }));
        }
        /// <summary>
        /// The query methods below all follow one pattern. The arguments and this proxy are copied
        /// into a per-call holder, then the holder's method is posted to the worker thread. Each
        /// holder type belongs to one method only and must not be shared between calls.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GenreQuery(System.Sooid profileid, Zalsabex.Broker.Api.GenreQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.GenreLite>> cb_result) {
            // A new holder per call keeps concurrent queries from overwriting each other's
            // arguments before the worker thread reads them.
            cru h = new cru();
            // The order of these assignments among themselves does not matter. What matters is
            // that all of them finish before Post.
            h.profileid = profileid;
            // Each holder type has its own name for the proxy field: upc here, upk in PeriodQuery,
            // ups in FormQuery. Code copied from one method into another must use the field names
            // of the new holder type.
            h.upc = this;
            // Only the reference to criteria is copied, if its type is a class. The worker then
            // reads the object as it is when the posted work runs, not as it was at this call.
            h.criteria = criteria;
            // The callback is kept only in this holder. If the same delegate is passed to two
            // concurrent queries, it is invoked once for each, through separate holders.
            h.cb_result = cb_result;
            // Post receives a new delegate on every call, bound to this call's holder h. That is
            // why two GenreQuery calls in a row cannot mix their criteria.
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.upd));
        }
        /// <summary>
        /// Follows the same steps as GenreQuery with the holder type cry. Only the criteria type
        /// and the element type of the Query handed to cb_result differ.
        /// </summary>
        void Zalsabex.Broker.Api.Library.PeriodQuery(System.Sooid profileid, Zalsabex.Broker.Api.PeriodQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PeriodLite>> cb_result) {
            cry h = new cry();
            h.profileid = profileid;
            h.upk = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.upl));
        }
        /// <summary>
        /// Same pattern with holder csc. The result is a Query of FormLite.
        /// </summary>
        void Zalsabex.Broker.Api.Library.FormQuery(System.Sooid profileid, Zalsabex.Broker.Api.FormQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FormLite>> cb_result) {
            csc h = new csc();
            h.profileid = profileid;
            h.ups = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.upt));
        }
        /// <summary>
        /// AlbumQuery and GetAlbumQueryInfo take the same AlbumQueryCriteria type, so one criteria
        /// object can be passed to both. They use separate holders, csg and csk, and this code does
        /// not order their callbacks relative to each other.
        /// </summary>
        void Zalsabex.Broker.Api.Library.AlbumQuery(System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
            csg h = new csg();
            h.profileid = profileid;
            h.uqa = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uqb));
        }
        /// <summary>
        /// Returns an AlbumQueryInfo rather than a Query, but builds and posts its holder exactly
        /// as AlbumQuery does.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetAlbumQueryInfo(System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryInfo> cb_result) {
            csk h = new csk();
            h.profileid = profileid;
            h.uqi = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uqj));
        }
        /// <summary>
        /// PerformerQuery and GetPerformerQueryInfo form the same pair as the album methods. They
        /// share PerformerQueryCriteria and differ in callback type and holder type.
        /// </summary>
        void Zalsabex.Broker.Api.Library.PerformerQuery(System.Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
            cso h = new cso();
            h.profileid = profileid;
            h.uqq = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uqr));
        }
        /// <summary>
        /// The holder css is distinct from cso, the holder of PerformerQuery, even though the
        /// fields copied into each are the same.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetPerformerQueryInfo(System.Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.PerformerQueryInfo> cb_result) {
            css h = new css();
            h.profileid = profileid;
            h.uqy = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uqz));
        }
        /// <summary>
        /// Track pair: TrackQuery delivers a Query of TrackLite, and GetTrackQueryInfo delivers a
        /// TrackQueryInfo for the same criteria type.
        /// </summary>
        void Zalsabex.Broker.Api.Library.TrackQuery(System.Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TrackLite>> cb_result) {
            csw h = new csw();
            h.profileid = profileid;
            h.urg = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.urh));
        }
        /// <summary>
        /// The holder cta receives profileid, this proxy, criteria and cb_result, the same four
        /// fields as every other non-virtual query holder.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetTrackQueryInfo(System.Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.TrackQueryInfo> cb_result) {
            cta h = new cta();
            h.profileid = profileid;
            h.urp = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.urq));
        }
        /// <summary>
        /// Work pair: both methods take WorkQueryCriteria. The same criteria type also feeds
        /// VirtualWorkQuery and SerializeWorkQuery further down.
        /// </summary>
        void Zalsabex.Broker.Api.Library.WorkQuery(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite>> cb_result) {
            cte h = new cte();
            h.profileid = profileid;
            h.urx = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.ury));
        }
        /// <summary>
        /// GetWorkQueryInfo posts its holder cti and returns. A WorkQueryInfo reaches the caller
        /// only through cb_result.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetWorkQueryInfo(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.WorkQueryInfo> cb_result) {
            cti h = new cti();
            h.profileid = profileid;
            h.usf = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.usg));
        }
        /// <summary>
        /// Unlike the other queries, the element type here is HistoryPlay, not a Lite type. The
        /// holder steps are unchanged.
        /// </summary>
        void Zalsabex.Broker.Api.Library.HistoryQuery(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>> cb_result) {
            ctm h = new ctm();
            h.profileid = profileid;
            h.usn = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uso));
        }
        /// <summary>
        /// Info counterpart of HistoryQuery, sharing HistoryQueryCriteria with it and with
        /// VirtualHistoryQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.GetHistoryQueryInfo(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.HistoryQueryInfo> cb_result) {
            ctq h = new ctq();
            h.profileid = profileid;
            h.usv = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.usw));
        }
        /// <summary>
        /// Country lookup with holder ctu. This is one of the query kinds that have no Info or
        /// Virtual variant here.
        /// </summary>
        void Zalsabex.Broker.Api.Library.CountryQuery(System.Sooid profileid, Zalsabex.Broker.Api.CountryQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CountryLite>> cb_result) {
            ctu h = new ctu();
            h.profileid = profileid;
            h.utd = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.ute));
        }
        /// <summary>
        /// Place lookup with holder cty. It follows the same steps as CountryQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.PlaceQuery(System.Sooid profileid, Zalsabex.Broker.Api.PlaceQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PlaceLite>> cb_result) {
            cty h = new cty();
            h.profileid = profileid;
            h.utl = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.utm));
        }
        /// <summary>
        /// Label lookup with holder cuc. The result is a Query of LabelLite.
        /// </summary>
        void Zalsabex.Broker.Api.Library.LabelQuery(System.Sooid profileid, Zalsabex.Broker.Api.LabelQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.LabelLite>> cb_result) {
            cuc h = new cuc();
            h.profileid = profileid;
            h.utt = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.utu));
        }
        /// <summary>
        /// Credit role lookup with holder cug. The result is a Query of CreditRoleLite.
        /// </summary>
        void Zalsabex.Broker.Api.Library.CreditRoleQuery(System.Sooid profileid, Zalsabex.Broker.Api.CreditRoleQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CreditRoleLite>> cb_result) {
            cug h = new cug();
            h.profileid = profileid;
            h.uub = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uuc));
        }
        /// <summary>
        /// The element type is Tag rather than a Lite type. The same TagQueryCriteria type is what
        /// SerializeTagQuery and DeserializeTagQuery convert.
        /// </summary>
        void Zalsabex.Broker.Api.Library.TagQuery(System.Sooid profileid, Zalsabex.Broker.Api.TagQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Tag>> cb_result) {
            cuk h = new cuk();
            h.profileid = profileid;
            h.uuj = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uuk));
        }
        /// <summary>
        /// The Virtual variants also carry queryparams in the holder alongside the criteria. It
        /// must be assigned before Post, like the other fields.
        /// </summary>
        void Zalsabex.Broker.Api.Library.VirtualAlbumQuery(System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualAlbumLiteQuery> cb_result) {
            cuo h = new cuo();
            h.profileid = profileid;
            h.uur = this;
            h.criteria = criteria;
            // queryparams is stored as a separate field next to criteria. The virtual holder
            // therefore carries five fields, where the plain query holders carry four.
            h.queryparams = queryparams;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uus));
        }
        /// <summary>
        /// Takes WorkQueryCriteria like WorkQuery, but delivers a VirtualWorkLiteQuery instead of a
        /// Query of WorkLite.
        /// </summary>
        void Zalsabex.Broker.Api.Library.VirtualWorkQuery(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualWorkLiteQuery> cb_result) {
            cus h = new cus();
            h.profileid = profileid;
            h.uuz = this;
            h.criteria = criteria;
            h.queryparams = queryparams;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uva));
        }
        /// <summary>
        /// Virtual performer variant with holder cuw. It has the same five fields as
        /// VirtualAlbumQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.VirtualPerformerQuery(System.Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualPerformerLiteQuery> cb_result) {
            cuw h = new cuw();
            h.profileid = profileid;
            h.uvh = this;
            h.criteria = criteria;
            h.queryparams = queryparams;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uvi));
        }
        /// <summary>
        /// Virtual track variant with holder cva. The result type is VirtualTrackLiteQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.VirtualTrackQuery(System.Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualTrackLiteQuery> cb_result) {
            cva h = new cva();
            h.profileid = profileid;
            h.uvp = this;
            h.criteria = criteria;
            h.queryparams = queryparams;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uvq));
        }
        /// <summary>
        /// Virtual history variant. Its result, VirtualHistoryPlayQuery, follows the HistoryPlay
        /// element type of HistoryQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.VirtualHistoryQuery(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualHistoryPlayQuery> cb_result) {
            cve h = new cve();
            h.profileid = profileid;
            h.uvx = this;
            h.criteria = criteria;
            h.queryparams = queryparams;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uvy));
        }
        /// <summary>
        /// The folder is captured with the criteria. Both are read on the worker thread, so they
        /// should not be changed by the caller until the callback runs.
        /// </summary>
        void Zalsabex.Broker.Api.Library.FolderItemQuery(System.Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>> cb_result) {
            cvi h = new cvi();
            h.profileid = profileid;
            h.uwf = this;
            // folder is the one argument here that the other query holders do not have. It is set
            // before criteria, but any order works as long as both are set before Post.
            h.folder = folder;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uwg));
        }
        /// <summary>
        /// Combines the folder of FolderItemQuery with the queryparams of the Virtual methods. This
        /// gives the widest holder here, with six fields.
        /// </summary>
        void Zalsabex.Broker.Api.Library.VirtualFolderItemQuery(System.Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualFolderItemQuery> cb_result) {
            cvm h = new cvm();
            h.profileid = profileid;
            h.uwn = this;
            h.folder = folder;
            h.criteria = criteria;
            // queryparams joins folder and criteria as data that the worker reads after this
            // method has already returned.
            h.queryparams = queryparams;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uwo));
        }
        /// <summary>
        /// Serialization of saved queries is done through the remote link as well, so even this
        /// conversion is asynchronous and answers through cb_result.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializeTagQuery(Zalsabex.Broker.Api.TagQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            // The serialize methods take no profileid. The holder gets only this proxy, the
            // criteria and the callback, and the bytes arrive later in cb_result.
            cvq h = new cvq();
            h.uwv = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uww));
        }
        /// <summary>
        /// The byte array is held by reference in the holder until the worker thread uses it.
        /// Filling or clearing it after this call can change what is sent.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeTagQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.TagQueryCriteria> cb_result) {
            cvu h = new cvu();
            // bytes goes into the holder before the proxy reference. That order is harmless, since
            // only the completion of all fields before Post matters.
            h.bytes = bytes;
            h.uxd = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uxe));
        }
        /// <summary>
        /// Tag item serialization, with holder cvy. The criteria type is TagItemQueryCriteria, not
        /// the TagQueryCriteria used by SerializeTagQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializeTagItemQuery(Zalsabex.Broker.Api.TagItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cvy h = new cvy();
            h.uxl = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uxm));
        }
        void Zalsabex.Broker.Api.Library.DeserializeTagItemQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.TagItemQueryCriteria> cb_result) {
            cwc h = new cwc();
            // As in DeserializeTagQuery, the array is captured by reference. The same caution
            // about changing it before the worker runs applies to every Deserialize method below.
            h.bytes = bytes;
            h.uxt = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uxu));
        }
        /// <summary>
        /// Playlist item serialization, with holder cwg. There is no matching PlaylistItemQuery
        /// method in this part of the class.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializePlaylistItemQuery(Zalsabex.Broker.Api.PlaylistItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cwg h = new cwg();
            h.uyb = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uyc));
        }
        /// <summary>
        /// Its callback type, PlaylistItemQueryCriteria, matches the parameter of
        /// SerializePlaylistItemQuery. So the two calls can be chained through the byte array.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializePlaylistItemQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistItemQueryCriteria> cb_result) {
            cwk h = new cwk();
            h.bytes = bytes;
            h.uyj = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uyk));
        }
        /// <summary>
        /// The byte array from this callback has the same type that DeserializeAlbumQuery accepts.
        /// A caller can pass it back there to get an AlbumQueryCriteria.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializeAlbumQuery(Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cwo h = new cwo();
            h.uyr = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uys));
        }
        /// <summary>
        /// The holder cws carries bytes, this proxy and the callback. There is no profileid, as in
        /// every Deserialize method.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeAlbumQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryCriteria> cb_result) {
            cws h = new cws();
            h.bytes = bytes;
            h.uyz = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uza));
        }
        /// <summary>
        /// Track criteria serialization, with holder cww. It is the counterpart of
        /// DeserializeTrackQuery just below.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializeTrackQuery(Zalsabex.Broker.Api.TrackQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cww h = new cww();
            h.uzh = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uzi));
        }
        /// <summary>
        /// Produces a TrackQueryCriteria usable with TrackQuery, GetTrackQueryInfo or
        /// VirtualTrackQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeTrackQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.TrackQueryCriteria> cb_result) {
            cxa h = new cxa();
            h.bytes = bytes;
            h.uzp = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uzq));
        }
        /// <summary>
        /// Performer criteria serialization, with holder cxe.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializePerformerQuery(Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cxe h = new cxe();
            h.uzx = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.uzy));
        }
        /// <summary>
        /// Produces a PerformerQueryCriteria for the performer query methods.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializePerformerQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.PerformerQueryCriteria> cb_result) {
            cxi h = new cxi();
            h.bytes = bytes;
            h.vaf = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.vag));
        }
        /// <summary>
        /// Work criteria serialization, with holder cxm.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializeWorkQuery(Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cxm h = new cxm();
            h.vao = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.vap));
        }
        /// <summary>
        /// Produces a WorkQueryCriteria, the type taken by WorkQuery, GetWorkQueryInfo and
        /// VirtualWorkQuery.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeWorkQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.WorkQueryCriteria> cb_result) {
            cxq h = new cxq();
            h.bytes = bytes;
            h.vax = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.vay));
        }
        /// <summary>
        /// History criteria serialization, with holder cxu.
        /// </summary>
        void Zalsabex.Broker.Api.Library.SerializeHistoryQuery(Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result) {
            cxu h = new cxu();
            h.vbf = this;
            h.criteria = criteria;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.vbg));
        }
        /// <summary>
        /// The last of the Deserialize methods. Like the others, it returns before the bytes are
        /// read and reports only through cb_result.
        /// </summary>
        void Zalsabex.Broker.Api.Library.DeserializeHistoryQuery(byte[] bytes, Base.ResultCallback<Zalsabex.Broker.Api.HistoryQueryCriteria> cb_result) {
            cxy h = new cxy();
            h.bytes = bytes;
            h.vbn = this;
            h.cb_result = cb_result;
            Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Eldelin.Concurrency.ClientContext>(h.vbo));
        }
    }
}

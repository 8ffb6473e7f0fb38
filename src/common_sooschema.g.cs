using System;
using Messaging;
using Zalsabex;

public static class EldelinMessages
{
    public static void Init()
    {
        common_sooschema.Register();
        metadata_sooschema.Register();
    }
}

public class common_sooschema
{
    public static void Register()
    {
        BinaryMessageEnvironment.RegisterSchema(1, "common_sooschema", "73189cbdc654ca6d887e0762403462f715ae1806");
BinaryMessageEnvironment.RegisterType(1, 1, delegate { return new Eldelin.Msg.Common.TimeStamp(); });
BinaryMessageEnvironment.RegisterType(1, 2, delegate { return new Eldelin.Msg.Common.DateTime(); });
BinaryMessageEnvironment.RegisterType(1, 3, delegate { return new Eldelin.Msg.Common.Null(); });
BinaryMessageEnvironment.RegisterType(1, 4, delegate { return new Eldelin.Msg.Common.SubscribeRequest(); });
BinaryMessageEnvironment.RegisterType(1, 5, delegate { return new Eldelin.Msg.Common.SubscribeResponse(); });
BinaryMessageEnvironment.RegisterType(1, 6, delegate { return new Eldelin.Msg.Common.UnsubscribeRequest(); });
BinaryMessageEnvironment.RegisterType(1, 7, delegate { return new Eldelin.Msg.Common.UnsubscribeResponse(); });
BinaryMessageEnvironment.RegisterType(1, 8, delegate { return new Eldelin.Msg.Common.Range64(); });
BinaryMessageEnvironment.RegisterType(1, 9, delegate { return new Eldelin.Msg.Common.Range(); });
BinaryMessageEnvironment.RegisterType(1, 10, delegate { return new Eldelin.Msg.Common.SuccessResponse(); });
BinaryMessageEnvironment.RegisterType(1, 11, delegate { return new Eldelin.Msg.Common.ErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 12, delegate { return new Eldelin.Msg.Common.NotSupportedErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 13, delegate { return new Eldelin.Msg.Common.NotImplementedErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 14, delegate { return new Eldelin.Msg.Common.NotLoggedInErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 15, delegate { return new Eldelin.Msg.Common.NotConnectedErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 16, delegate { return new Eldelin.Msg.Common.NotAuthorizedErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 17, delegate { return new Eldelin.Msg.Common.NotFoundErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 18, delegate { return new Eldelin.Msg.Common.DuplicateErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 19, delegate { return new Eldelin.Msg.Common.InvalidArgumentErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 20, delegate { return new Eldelin.Msg.Common.InvalidResponseErrorResponse(); });
BinaryMessageEnvironment.RegisterType(1, 21, delegate { return new Eldelin.Msg.Common.Note(); });
BinaryMessageEnvironment.RegisterType(1, 22, delegate { return new Eldelin.Msg.Common.Ping(); });
BinaryMessageEnvironment.RegisterType(1, 23, delegate { return new Eldelin.Msg.Common.Pong(); });
BinaryMessageEnvironment.RegisterType(1, 24, delegate { return new Eldelin.Msg.Common.IntegerResponse(); });
BinaryMessageEnvironment.RegisterType(1, 25, delegate { return new Eldelin.Msg.Common.RealResponse(); });
BinaryMessageEnvironment.RegisterType(1, 26, delegate { return new Eldelin.Msg.Common.StringResponse(); });
BinaryMessageEnvironment.RegisterType(1, 27, delegate { return new Eldelin.Msg.Common.StringPair(); });
BinaryMessageEnvironment.RegisterType(1, 28, delegate { return new Eldelin.Msg.Common.StringPairList(); });
BinaryMessageEnvironment.RegisterType(1, 29, delegate { return new Eldelin.Msg.Common.SooidPair(); });
BinaryMessageEnvironment.RegisterType(1, 30, delegate { return new Eldelin.Msg.Common.SooidList(); });
BinaryMessageEnvironment.RegisterType(1, 31, delegate { return new Eldelin.Msg.Common.StringList(); });
BinaryMessageEnvironment.RegisterType(1, 32, delegate { return new Eldelin.Msg.Common.YearRange(); });
BinaryMessageEnvironment.RegisterType(1, 33, delegate { return new Eldelin.Msg.Common.CancelSubscriptionRequest(); });
BinaryMessageEnvironment.RegisterType(1, 34, delegate { return new Eldelin.Msg.Common.SubscriptionCanceledResponse(); });
BinaryMessageEnvironment.RegisterType(1, 35, delegate { return new Eldelin.Msg.Common.Variant(); });
        
    }
}

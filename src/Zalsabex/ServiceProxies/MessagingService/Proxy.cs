/*
 * Reads a user's messages, registers a device for push, and reports whether a message was seen or
 * engaged with. Each is a single request through the base proxy, sent with CancellationToken.None.
 * The MessagePack-annotated classes describe a message with its templates, user data, tags, rule
 * tree, timestamps and status, each mapped to a named key. Message.ToJson turns a message back
 * into a JDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.ServiceProxies.MessagingService
{
    using MessagePack;

    /// <summary>
    /// Proxy for the in-app messaging service: a user's messages, device registration for push,
    /// and the seen/engaged events the client reports.
    /// </summary>
    public class Proxy : BaseProxy
    {
        public Proxy(string? baseurl = null) : base("https://messaging-service.example/", 1, "messagingservice",
            () => OverrideBaseUrl, () => Environment, baseurl)
        {
        }

        public static string? OverrideBaseUrl;
        public static string? Environment;

        /// <summary>
        /// The user id is URL-encoded into the path, and callers cannot cancel this request.
        /// </summary>
        public Task<Result<List<Message>>> GetMessages(string userid)
        {
            return Get<List<Message>>("users/" + UrlEncoding.Encode(userid) + "/messages", CancellationToken.None);
        }

        public async Task<Result> RegisterDevice(string id, string token, string userid, string platform, string version, string product, string language)
        {
            // All seven values are posted as one flat JSON object with camel-case keys.
            var request = new JDictionary(
                "id", id,
                "token", token,
                "userId", userid,
                "platform", platform,
                "version", version,
                "product", product,
                "language", language);
            return await PostJSON("devices", request, CancellationToken.None);
        }

        /// <summary>
        /// Only EventType.Seen is sent as "seen". Every other value is sent as "engaged".
        /// </summary>
        public Task<Result<JDictionary>> ReportEvent(string userid, string messageid, EventType type)
        {
            var request = new JDictionary(
                "userId", userid,
                "messageId", messageid,
                "event", type == EventType.Seen ? "seen" : "engaged");
            return PostJSON("events", request, CancellationToken.None);
        }
    }

    public enum EventType
    {
        Seen,
        Engaged
    }

    /// <summary>
    /// Has one more state than EventType: Delivered comes before Seen and Engaged.
    /// </summary>
    public enum MessageStatus
    {
        Delivered,
        Seen,
        Engaged
    }

    /// <summary>
    /// Each property has a string Key, so MessagePack reads and writes these objects as maps under
    /// those names rather than by position.
    /// </summary>
    [MessagePackObject]
    public class MessageTemplate
    {
        [Key("key")]
        public string Key { get; set; }
        [Key("templateJson")]
        public string TemplateJson { get; set; }
    }

    [MessagePackObject]
    public class Rule
    {
        [Key("op")]
        public string? Op { get; set; }
        [Key("field")]
        public string? Field { get; set; }
        [Key("value")]
        public string? Value { get; set; }
        /// <summary>
        /// A rule can hold child rules, forming a tree. The list starts empty rather than null.
        /// </summary>
        [Key("rules")]
        public List<Rule> Rules { get; set; } = new List<Rule>();
    }

    [MessagePackObject]
    public class Message
    {
        [Key("id")]
        public string MessageId { get; set; }
        [Key("userId")]
        public string UserId { get; set; }
        [Key("templates")]
        public List<MessageTemplate> Templates { get; set; } = new List<MessageTemplate>();
        [Key("userData")]
        public Dictionary<string, string>? UserData { get; set; }
        [Key("tags")]
        public List<string> Tags { get; set; } = new List<string>();
        [Key("rule")]
        public Rule? Rule { get; set; }
        [Key("expiresAt")]
        public DateTime? ExpiresAt { get; set; }
        [Key("createdAt")]
        public DateTime? CreatedAt { get; set; }
        [Key("status")]
        public MessageStatus Status { get; set; }

        /// <summary>
        /// The message as JSON, for the log.
        /// </summary>
        public JDictionary ToJson()
        {
            // Rule is left out of this JSON. Status is written as its enum name, for example
            // "Delivered". UserData becomes null when absent, and otherwise its entries are copied
            // into an object-keyed dictionary so JDictionary can take them.
            return new JDictionary(
                "id", MessageId,
                "userId", UserId,
                "templates", new JList(Templates.Select(t => new JDictionary("key", t.Key, "templateJson", t.TemplateJson))),
                "userData", UserData == null ? null : new JDictionary(UserData.ToDictionary(kv => (object)kv.Key, kv => (object)kv.Value)),
                "tags", new JList(Tags),
                "expiresAt", ExpiresAt,
                "createdAt", CreatedAt,
                "status", Status.ToString());
        }
    }
}

/*
 * Shared by-value types for the broker API: settings action and save results, alerts, version
 * info, message templates, nested rules, storage issues and storage create or edit requests, plus
 * two integer geometry structs. Nearly all of them only hold values. The behavior lies in the
 * constructors that fill in defaults and in the Clone methods of the storage types.
 */
using System;
using System.Collections.Generic;
using Zalsabex.FileSystem;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Api
{
    [ByVal] 
    public sealed class SqliteMigrationOffer
    {
        public long? RequiredBytes { get; set; }

        public long? AvailableBytes { get; set; } 

        /// <summary>
        /// Stored on its own and not worked out from RequiredBytes and AvailableBytes, so whoever
        /// fills this object must keep the three values consistent.
        /// </summary>
        public bool IsSpaceSufficient { get; set; }
    }

    [ByVal]
    public sealed class ZalsabexApiSettingsButtonPressResult
    {
        public ZalsabexApiSettingsButtonPressResult()
        {
            // Starts as an empty list so callers can add errors without a null check, unless the
            // setter later replaces it with null.
            Errors = new List<String>();
        }

        public bool IsSuccess
        {
            get;
            set;
        }

        public string SettingsJson
        {
            get;
            set;
        }

        public IList<string> Errors
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }
    
    [ByVal]
    public sealed class ZalsabexApiSettingsSaveResult
    {
        public ZalsabexApiSettingsSaveResult()
        {
            // Same default as the button-press result: an empty, non-null error list.
            Errors = new List<string>();
        }

        public bool IsSuccess
        {
            get;
            set;
        }

        public string SettingsJson
        {
            get;
            set;
        }

        public IList<string> Errors
        {
            get;
            set;
        }
    }

    [ByVal]
    public sealed class Alert
    {
        public Sooid AlertId { get; set; }

        public AlertType Type { get; set; }

        public string Sender { get; set; }

        public string Name { get; set; }

        public Sooid? ZoneId { get; set; }

        public bool WaitUntilIdle { get; set; }

        public string TextKey { get; set; }

        public IDictionary<string, string> TextParameters { get; set; }

        /// <summary>
        /// Sets every field from the arguments, and a missing text-parameter dictionary is replaced
        /// by an empty one.
        /// </summary>
        public Alert(Sooid alertid, AlertType type, string sender, string textkey, IDictionary<string, string> textparams = null, Sooid? zoneid = null, bool waituntilidle = false)
        {
            AlertId = alertid;
            Type = type;
            Sender = sender;
            TextKey = textkey;
            TextParameters = textparams ?? new Dictionary<string, string>();
            ZoneId = zoneid;
            WaitUntilIdle = waituntilidle;
        }

        public Alert(AlertType type, string sender, string textkey, IDictionary<string, string> textparams = null, Sooid? zoneid = null, bool waituntilidle = false)
        {
            // Builds a fresh id from the fixed value 11 and a new Guid, so each alert made through
            // this constructor gets a distinct AlertId.
            AlertId = new Sooid(11, Guid.NewGuid());
            Type = type;
            Sender = sender;
            TextKey = textkey;
            TextParameters = textparams ?? new Dictionary<string, string>();
            ZoneId = zoneid;
            WaitUntilIdle = waituntilidle;
        }

        /// <summary>
        /// Leaves every property at its default, so TextParameters is null here, unlike in the
        /// other two constructors.
        /// </summary>
        public Alert()
        {
        }
    }

    [ByVal] 
    public sealed class Version
    {
        public int MachineValue { get; set; }

        public string Branch { get; set; }

        public string DisplayValue { get; set; }
    }

    [ByVal]
    public class MessageTemplate
    {
        public string Key { get; set; }

        public string TemplateJson { get; set; }
    }

    [ByVal]
    public sealed class Rule
    {
        public string Op { get; set; }

        public string Field { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Makes rules recursive: a rule can hold child rules, each with its own Op, Field, Value
        /// and further Rules.
        /// </summary>
        public IList<Rule> Rules { get; set; }
    }

    [ByVal]
    public sealed class StorageIssue
    {
        public string IssueKey { get; set; }

        public StorageIssueKind Kind { get; set; }

        public StorageIssueTier Tier { get; set; }

        public bool IsInternalDrive { get; set; }

        public string Label { get; set; }

        public string Vendor { get; set; }

        public string Model { get; set; }

        public long? SizeBytes { get; set; }

        public bool? MountableReadOnly { get; set; }

        public string FsType { get; set; }
    }

    [ByVal]
    public sealed class ITunesStorageConfig
    {
        public ITunesStorageConfig() { }

        public string Path { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, though the only field here is an immutable string.
        /// </summary>
        public ITunesStorageConfig Clone()
        {
            return (ITunesStorageConfig)this.MemberwiseClone();
        }
    }

    [ByVal]
    public sealed class StorageEdit
    {
        public StorageEdit()
        {
        }

        public System.Guid LocationId{ get; set; }

        public FileSystemEntry Location { get; set; }

        public IList<string> IgnorePatterns { get; set; }

        /// <summary>
        /// These settings are nullable here but plain values in StorageCreate, so an edit can leave
        /// a setting absent.
        /// </summary>
        public bool? IgnoreItunes { get; set; }

        public bool? IgnorePlaylists { get; set; }

        public int? RescanDelay { get; set; }

        public bool? RespectBgWorkSchedule { get; set; }

        public StorageEdit Clone()
        {
            // The copy is shallow: the clone shares the same IgnorePatterns list and Location
            // object with the source, so changing the list through one of them changes it for
            // both.
            return (StorageEdit)this.MemberwiseClone();
        }
    }

    [ByVal]
    public sealed class StorageCreate
    {
        public StorageCreate() { }

        public FileSystemEntry Location { get; set; }

        public IList<string> IgnorePatterns { get; set; }

        public bool IgnoreItunes { get; set; }

        public bool IgnorePlaylists { get; set; }

        public int RescanDelay { get; set; }

        public bool RespectBgWorkSchedule { get; set; }

        public StorageCreate Clone()
        {
            // Shallow as well: IgnorePatterns and Location are shared between the copy and the
            // original.
            return (StorageCreate)this.MemberwiseClone();
        }
    }

    public struct Point
    {
        public int X { get; set; }

        public int Y { get; set; }
    }

    public struct Rect
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}

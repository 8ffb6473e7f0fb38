/*
 * Converts a WorkQueryCriteria object to and from a tagged binary stream of fields. Serialize
 * writes each field that differs from its default as a field id followed by the value, and ends
 * with a zero id. Populate reads that sequence back into an object made by Create, stopping at the
 * zero id. Lists and the two composition dates are written inside
 * BeginLengthPrefix/EndLengthPrefix brackets, and on reading, the integer at the start of that
 * bracket is read and thrown away. Nested objects such as the ordering, composers, tags and
 * locations go through the shared remoting context in both directions, and element counts are
 * checked by ListCapacity before any list is allocated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Shared = Zalsabex.Broker.Api;
namespace Eldelin.Broker.Api {
/// <summary>
/// Implements ITypeAdapter for WorkQueryCriteria. Only value transfer is supported: the binding
/// hooks do nothing, and remote method calls are refused.
/// </summary>
public class Eldelin_Broker_Api_WorkQueryCriteria_Adapter : ITypeAdapter {
/// <summary>
/// Remoting context for nested objects; Populate reads them with GetObject and Serialize writes
/// them with PutObject, so the same context type serves both directions.
/// </summary>
readonly IRemotingContext _cx;
public Eldelin_Broker_Api_WorkQueryCriteria_Adapter(IRemotingContext cx)
{
_cx = cx;
}
/// <summary>
/// The oid is ignored, and each call returns a fresh criteria object. Any field that the stream
/// does not carry keeps the value the constructor gives it.
/// </summary>
public Object Create(long oid)
{
return new Shared::WorkQueryCriteria();
}
/// <summary>
/// Fills obj from r starting at pos and leaves pos just past the terminating zero id, so a caller
/// can keep reading after this object. The props table maps each id read from the stream to a
/// PropertyMapping, and the switch dispatches on that mapping's LocalId rather than on the raw id.
/// </summary>
public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
{
Shared::WorkQueryCriteria x = (Shared::WorkQueryCriteria)obj;
int id;
// The zero id written at the end of Serialize ends the loop. Ids may arrive in any order, and a
// repeated id simply overwrites the earlier value.
while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
// The id read from the stream is used directly as an index into props, so the table must have an
// entry for every id the sender can write.
PropertyMapping p = props[id];
switch (p.LocalId) {
case 1: // UiLanguage
x.UiLanguage = RemotingUtils.ReadString(r, ref pos);
break;
case 2: // LanguagePreferences
// Reads and discards the integer at the start of the list. Serialize reserves that slot with
// BeginLengthPrefix before writing the count, so skipping it puts pos on the element count.
RemotingUtils.ReadInteger(r, ref pos);
int LanguagePreferencesCount = RemotingUtils.ReadInteger(r, ref pos);
// The capacity is only a hint bounded by the bytes left. The loop below still runs the full count
// read from the stream, and Add grows the list if needed.
x.LanguagePreferences = new System.Collections.Generic.List<System.String>(ListCapacity(LanguagePreferencesCount, r, pos));
for (int LanguagePreferencesIndex = 0; LanguagePreferencesIndex < LanguagePreferencesCount; LanguagePreferencesIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.LanguagePreferences.Add(item);
}
break;
case 3: // Ordering
// Delegates to the context, which advances pos past the nested object. The result is cast straight
// to WorkQueryOrdering, so the stream must hold an object of that type here.
x.Ordering = (Shared::WorkQueryOrdering)_cx.GetObject(r, ref pos);
break;
case 4: // IncludeUninterestingWorks
x.IncludeUninterestingWorks = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 5: // IncludeHidden
x.IncludeHidden = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 6: // RequireHidden
x.RequireHidden = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 7: // RequireHasClassicalComposer
x.RequireHasClassicalComposer = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 8: // ExcludeHasClassicalComposer
x.ExcludeHasClassicalComposer = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 9: // TextFilter
x.TextFilter = RemotingUtils.ReadString(r, ref pos);
break;
case 10: // WorkTitleTextFilter
x.WorkTitleTextFilter = RemotingUtils.ReadString(r, ref pos);
break;
case 11: // WorkComposerTextFilter
x.WorkComposerTextFilter = RemotingUtils.ReadString(r, ref pos);
break;
case 12: // WorkPeriodTextFilter
x.WorkPeriodTextFilter = RemotingUtils.ReadString(r, ref pos);
break;
case 13: // WorkFormTextFilter
x.WorkFormTextFilter = RemotingUtils.ReadString(r, ref pos);
break;
case 14: // WorkInstrumentationTextFilter
x.WorkInstrumentationTextFilter = RemotingUtils.ReadString(r, ref pos);
break;
case 15: // RequiresMissingItems
x.RequiresMissingItems = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 16: // ComposersMode
// The integer is cast to the enum without a range check, so an unknown number becomes an enum
// value with no name instead of causing an error.
x.ComposersMode = ((Shared::CriteriaMode)RemotingUtils.ReadInteger(r, ref pos));
break;
case 17: // RequireComposers
RemotingUtils.ReadInteger(r, ref pos);
int RequireComposersCount = RemotingUtils.ReadInteger(r, ref pos);
// The composer, tag and location lists follow the same layout as the string lists. The only
// difference is that each element is a nested object obtained through _cx instead of a plain
// string.
x.RequireComposers = new List<Shared::PerformerLite>(ListCapacity(RequireComposersCount, r, pos));
for (int RequireComposersIndex = 0; RequireComposersIndex < RequireComposersCount; RequireComposersIndex++) {
Shared::PerformerLite item = (Shared::PerformerLite)_cx.GetObject(r, ref pos);
x.RequireComposers.Add(item);
}
break;
case 18: // ExcludeComposers
RemotingUtils.ReadInteger(r, ref pos);
int ExcludeComposersCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludeComposers = new List<Shared::PerformerLite>(ListCapacity(ExcludeComposersCount, r, pos));
for (int ExcludeComposersIndex = 0; ExcludeComposersIndex < ExcludeComposersCount; ExcludeComposersIndex++) {
Shared::PerformerLite item = (Shared::PerformerLite)_cx.GetObject(r, ref pos);
x.ExcludeComposers.Add(item);
}
break;
case 19: // PeriodsMode
x.PeriodsMode = ((Shared::CriteriaMode)RemotingUtils.ReadInteger(r, ref pos));
break;
case 20: // RequirePeriods
RemotingUtils.ReadInteger(r, ref pos);
int RequirePeriodsCount = RemotingUtils.ReadInteger(r, ref pos);
x.RequirePeriods = new System.Collections.Generic.List<System.String>(ListCapacity(RequirePeriodsCount, r, pos));
for (int RequirePeriodsIndex = 0; RequirePeriodsIndex < RequirePeriodsCount; RequirePeriodsIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.RequirePeriods.Add(item);
}
break;
case 21: // ExcludePeriods
RemotingUtils.ReadInteger(r, ref pos);
int ExcludePeriodsCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludePeriods = new System.Collections.Generic.List<System.String>(ListCapacity(ExcludePeriodsCount, r, pos));
for (int ExcludePeriodsIndex = 0; ExcludePeriodsIndex < ExcludePeriodsCount; ExcludePeriodsIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.ExcludePeriods.Add(item);
}
break;
case 22: // GenresMode
x.GenresMode = ((Shared::CriteriaMode)RemotingUtils.ReadInteger(r, ref pos));
break;
case 23: // RequireGenres
RemotingUtils.ReadInteger(r, ref pos);
int RequireGenresCount = RemotingUtils.ReadInteger(r, ref pos);
x.RequireGenres = new System.Collections.Generic.List<System.String>(ListCapacity(RequireGenresCount, r, pos));
for (int RequireGenresIndex = 0; RequireGenresIndex < RequireGenresCount; RequireGenresIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.RequireGenres.Add(item);
}
break;
case 24: // ExcludeGenres
RemotingUtils.ReadInteger(r, ref pos);
int ExcludeGenresCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludeGenres = new System.Collections.Generic.List<System.String>(ListCapacity(ExcludeGenresCount, r, pos));
for (int ExcludeGenresIndex = 0; ExcludeGenresIndex < ExcludeGenresCount; ExcludeGenresIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.ExcludeGenres.Add(item);
}
break;
case 25: // FormsMode
x.FormsMode = ((Shared::CriteriaMode)RemotingUtils.ReadInteger(r, ref pos));
break;
case 26: // RequireForms
RemotingUtils.ReadInteger(r, ref pos);
int RequireFormsCount = RemotingUtils.ReadInteger(r, ref pos);
x.RequireForms = new System.Collections.Generic.List<System.String>(ListCapacity(RequireFormsCount, r, pos));
for (int RequireFormsIndex = 0; RequireFormsIndex < RequireFormsCount; RequireFormsIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.RequireForms.Add(item);
}
break;
case 27: // ExcludeForms
RemotingUtils.ReadInteger(r, ref pos);
int ExcludeFormsCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludeForms = new System.Collections.Generic.List<System.String>(ListCapacity(ExcludeFormsCount, r, pos));
for (int ExcludeFormsIndex = 0; ExcludeFormsIndex < ExcludeFormsCount; ExcludeFormsIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.ExcludeForms.Add(item);
}
break;
case 28: // InstrumentationsMode
x.InstrumentationsMode = ((Shared::CriteriaMode)RemotingUtils.ReadInteger(r, ref pos));
break;
case 29: // RequireInstrumentations
RemotingUtils.ReadInteger(r, ref pos);
int RequireInstrumentationsCount = RemotingUtils.ReadInteger(r, ref pos);
x.RequireInstrumentations = new System.Collections.Generic.List<System.String>(ListCapacity(RequireInstrumentationsCount, r, pos));
for (int RequireInstrumentationsIndex = 0; RequireInstrumentationsIndex < RequireInstrumentationsCount; RequireInstrumentationsIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.RequireInstrumentations.Add(item);
}
break;
case 30: // ExcludeInstrumentations
RemotingUtils.ReadInteger(r, ref pos);
int ExcludeInstrumentationsCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludeInstrumentations = new System.Collections.Generic.List<System.String>(ListCapacity(ExcludeInstrumentationsCount, r, pos));
for (int ExcludeInstrumentationsIndex = 0; ExcludeInstrumentationsIndex < ExcludeInstrumentationsCount; ExcludeInstrumentationsIndex++) {
string item = RemotingUtils.ReadString(r, ref pos);
x.ExcludeInstrumentations.Add(item);
}
break;
case 31: // RequireTags
RemotingUtils.ReadInteger(r, ref pos);
int RequireTagsCount = RemotingUtils.ReadInteger(r, ref pos);
x.RequireTags = new System.Collections.Generic.List<Shared::TagLite>(ListCapacity(RequireTagsCount, r, pos));
for (int RequireTagsIndex = 0; RequireTagsIndex < RequireTagsCount; RequireTagsIndex++) {
Shared::TagLite item = (Shared::TagLite)_cx.GetObject(r, ref pos);
x.RequireTags.Add(item);
}
break;
case 32: // ExcludeTags
RemotingUtils.ReadInteger(r, ref pos);
int ExcludeTagsCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludeTags = new System.Collections.Generic.List<Shared::TagLite>(ListCapacity(ExcludeTagsCount, r, pos));
for (int ExcludeTagsIndex = 0; ExcludeTagsIndex < ExcludeTagsCount; ExcludeTagsIndex++) {
Shared::TagLite item = (Shared::TagLite)_cx.GetObject(r, ref pos);
x.ExcludeTags.Add(item);
}
break;
case 33: // RequireLocations
RemotingUtils.ReadInteger(r, ref pos);
int RequireLocationsCount = RemotingUtils.ReadInteger(r, ref pos);
x.RequireLocations = new System.Collections.Generic.List<Shared::Location>(ListCapacity(RequireLocationsCount, r, pos));
for (int RequireLocationsIndex = 0; RequireLocationsIndex < RequireLocationsCount; RequireLocationsIndex++) {
Shared::Location item = (Shared::Location)_cx.GetObject(r, ref pos);
x.RequireLocations.Add(item);
}
break;
case 34: // ExcludeLocations
RemotingUtils.ReadInteger(r, ref pos);
int ExcludeLocationsCount = RemotingUtils.ReadInteger(r, ref pos);
x.ExcludeLocations = new System.Collections.Generic.List<Shared::Location>(ListCapacity(ExcludeLocationsCount, r, pos));
for (int ExcludeLocationsIndex = 0; ExcludeLocationsIndex < ExcludeLocationsCount; ExcludeLocationsIndex++) {
Shared::Location item = (Shared::Location)_cx.GetObject(r, ref pos);
x.ExcludeLocations.Add(item);
}
break;
case 35: // RequireIsFavorite
x.RequireIsFavorite = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 36: // ExcludeIsFavorite
x.ExcludeIsFavorite = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 37: // RequireIsBanned
x.RequireIsBanned = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 38: // ExcludeIsBanned
x.ExcludeIsBanned = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 39: // MinPerformanceCount
// Nullable integer. Serialize writes this field only when it has a value, so an absent field
// leaves the default from Create.
x.MinPerformanceCount = RemotingUtils.ReadOptionalInteger(r, ref pos);
break;
case 40: // MaxPerformanceCount
x.MaxPerformanceCount = RemotingUtils.ReadOptionalInteger(r, ref pos);
break;
case 41: // MinCompositionDate
// The dates are wrapped in a length prefix the same way the lists are. After the prefix slot is
// skipped, the custom value reader parses the date itself.
RemotingUtils.ReadInteger(r, ref pos);
x.MinCompositionDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r, ref pos);
break;
case 42: // MaxCompositionDate
RemotingUtils.ReadInteger(r, ref pos);
x.MaxCompositionDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r, ref pos);
break;
case 43: // InvertCompositionDateRange
x.InvertCompositionDateRange = RemotingUtils.ReadBoolean(r, ref pos);
break;
// When the LocalId is not handled by any case, the mapping's own Skip moves pos past the value, so
// the loop stays aligned on the next id.
default:
p.Skip(r, ref pos);
break;
}
}
}
/// <summary>
/// Writes only the fields that differ from their defaults: references that are not null, booleans
/// that are true, enums that are not default, and nullable values that are set. Populate needs
/// nothing more, because any field left out keeps the default from Create.
/// </summary>
public void Serialize(Object obj, Stream stream)
{
Shared::WorkQueryCriteria x = (Shared::WorkQueryCriteria)obj;
// A null string is left out entirely, but an empty string is still written, so after a round trip
// the two remain different.
if (null != x.UiLanguage) {
RemotingUtils.WriteFlexInt(1, stream);
RemotingUtils.WriteString(x.UiLanguage, stream);
}
if (null != x.LanguagePreferences) {
RemotingUtils.WriteFlexInt(2, stream);
// BeginLengthPrefix returns a marker that must be passed to the matching EndLengthPrefix after the
// elements. Every list and date follows this Begin, write, End order.
int LanguagePreferences_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
// An empty list that is not null still gets its id, prefix and a count of zero. Populate therefore
// rebuilds it as an empty list rather than leaving it null.
RemotingUtils.WriteInteger(x.LanguagePreferences.Count, stream);
foreach (string item in x.LanguagePreferences) {
RemotingUtils.WriteString(item, stream);
}
// Closes the bracket opened above. Without it, the integer that Populate reads and discards before
// the count would not line up.
RemotingUtils.EndLengthPrefix(stream, LanguagePreferences_length_prefix);
}
if (null != x.Ordering) {
RemotingUtils.WriteFlexInt(3, stream);
_cx.PutObject(x.Ordering, stream, false);
}
// A false boolean is never written, so the reader sees it only as an absent id and keeps the
// default from Create.
if (x.IncludeUninterestingWorks) {
RemotingUtils.WriteFlexInt(4, stream);
RemotingUtils.WriteBoolean(x.IncludeUninterestingWorks, stream);
}
if (x.IncludeHidden) {
RemotingUtils.WriteFlexInt(5, stream);
RemotingUtils.WriteBoolean(x.IncludeHidden, stream);
}
if (x.RequireHidden) {
RemotingUtils.WriteFlexInt(6, stream);
RemotingUtils.WriteBoolean(x.RequireHidden, stream);
}
if (x.RequireHasClassicalComposer) {
RemotingUtils.WriteFlexInt(7, stream);
RemotingUtils.WriteBoolean(x.RequireHasClassicalComposer, stream);
}
if (x.ExcludeHasClassicalComposer) {
RemotingUtils.WriteFlexInt(8, stream);
RemotingUtils.WriteBoolean(x.ExcludeHasClassicalComposer, stream);
}
if (null != x.TextFilter) {
RemotingUtils.WriteFlexInt(9, stream);
RemotingUtils.WriteString(x.TextFilter, stream);
}
if (null != x.WorkTitleTextFilter) {
RemotingUtils.WriteFlexInt(10, stream);
RemotingUtils.WriteString(x.WorkTitleTextFilter, stream);
}
if (null != x.WorkComposerTextFilter) {
RemotingUtils.WriteFlexInt(11, stream);
RemotingUtils.WriteString(x.WorkComposerTextFilter, stream);
}
if (null != x.WorkPeriodTextFilter) {
RemotingUtils.WriteFlexInt(12, stream);
RemotingUtils.WriteString(x.WorkPeriodTextFilter, stream);
}
if (null != x.WorkFormTextFilter) {
RemotingUtils.WriteFlexInt(13, stream);
RemotingUtils.WriteString(x.WorkFormTextFilter, stream);
}
if (null != x.WorkInstrumentationTextFilter) {
RemotingUtils.WriteFlexInt(14, stream);
RemotingUtils.WriteString(x.WorkInstrumentationTextFilter, stream);
}
if (x.RequiresMissingItems) {
RemotingUtils.WriteFlexInt(15, stream);
RemotingUtils.WriteBoolean(x.RequiresMissingItems, stream);
}
// The mode is written as its integer value only when it differs from default(CriteriaMode).
// Populate casts that integer back without checking it.
if (default(Shared::CriteriaMode) != x.ComposersMode) {
RemotingUtils.WriteFlexInt(16, stream);
RemotingUtils.WriteInteger((int)x.ComposersMode, stream);
}
if (null != x.RequireComposers) {
RemotingUtils.WriteFlexInt(17, stream);
int RequireComposers_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequireComposers.Count, stream);
foreach (Shared::PerformerLite item in x.RequireComposers) {
// Each nested composer goes through the context in the same order as the list, which keeps it
// matched with the GetObject calls in Populate.
_cx.PutObject(item, stream, false);
}
RemotingUtils.EndLengthPrefix(stream, RequireComposers_length_prefix);
}
if (null != x.ExcludeComposers) {
RemotingUtils.WriteFlexInt(18, stream);
int ExcludeComposers_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludeComposers.Count, stream);
foreach (Shared::PerformerLite item in x.ExcludeComposers) {
_cx.PutObject(item, stream, false);
}
RemotingUtils.EndLengthPrefix(stream, ExcludeComposers_length_prefix);
}
if (default(Shared::CriteriaMode) != x.PeriodsMode) {
RemotingUtils.WriteFlexInt(19, stream);
RemotingUtils.WriteInteger((int)x.PeriodsMode, stream);
}
if (null != x.RequirePeriods) {
RemotingUtils.WriteFlexInt(20, stream);
int RequirePeriods_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequirePeriods.Count, stream);
foreach (string item in x.RequirePeriods) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, RequirePeriods_length_prefix);
}
if (null != x.ExcludePeriods) {
RemotingUtils.WriteFlexInt(21, stream);
int ExcludePeriods_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludePeriods.Count, stream);
foreach (string item in x.ExcludePeriods) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, ExcludePeriods_length_prefix);
}
if (default(Shared::CriteriaMode) != x.GenresMode) {
RemotingUtils.WriteFlexInt(22, stream);
RemotingUtils.WriteInteger((int)x.GenresMode, stream);
}
if (null != x.RequireGenres) {
RemotingUtils.WriteFlexInt(23, stream);
int RequireGenres_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequireGenres.Count, stream);
foreach (string item in x.RequireGenres) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, RequireGenres_length_prefix);
}
if (null != x.ExcludeGenres) {
RemotingUtils.WriteFlexInt(24, stream);
int ExcludeGenres_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludeGenres.Count, stream);
foreach (string item in x.ExcludeGenres) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, ExcludeGenres_length_prefix);
}
if (default(Shared::CriteriaMode) != x.FormsMode) {
RemotingUtils.WriteFlexInt(25, stream);
RemotingUtils.WriteInteger((int)x.FormsMode, stream);
}
if (null != x.RequireForms) {
RemotingUtils.WriteFlexInt(26, stream);
int RequireForms_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequireForms.Count, stream);
foreach (string item in x.RequireForms) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, RequireForms_length_prefix);
}
if (null != x.ExcludeForms) {
RemotingUtils.WriteFlexInt(27, stream);
int ExcludeForms_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludeForms.Count, stream);
foreach (string item in x.ExcludeForms) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, ExcludeForms_length_prefix);
}
if (default(Shared::CriteriaMode) != x.InstrumentationsMode) {
RemotingUtils.WriteFlexInt(28, stream);
RemotingUtils.WriteInteger((int)x.InstrumentationsMode, stream);
}
if (null != x.RequireInstrumentations) {
RemotingUtils.WriteFlexInt(29, stream);
int RequireInstrumentations_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequireInstrumentations.Count, stream);
foreach (string item in x.RequireInstrumentations) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, RequireInstrumentations_length_prefix);
}
if (null != x.ExcludeInstrumentations) {
RemotingUtils.WriteFlexInt(30, stream);
int ExcludeInstrumentations_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludeInstrumentations.Count, stream);
foreach (string item in x.ExcludeInstrumentations) {
RemotingUtils.WriteString(item, stream);
}
RemotingUtils.EndLengthPrefix(stream, ExcludeInstrumentations_length_prefix);
}
if (null != x.RequireTags) {
RemotingUtils.WriteFlexInt(31, stream);
int RequireTags_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequireTags.Count, stream);
foreach (Shared::TagLite item in x.RequireTags) {
_cx.PutObject(item, stream, false);
}
RemotingUtils.EndLengthPrefix(stream, RequireTags_length_prefix);
}
if (null != x.ExcludeTags) {
RemotingUtils.WriteFlexInt(32, stream);
int ExcludeTags_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludeTags.Count, stream);
foreach (Shared::TagLite item in x.ExcludeTags) {
_cx.PutObject(item, stream, false);
}
RemotingUtils.EndLengthPrefix(stream, ExcludeTags_length_prefix);
}
if (null != x.RequireLocations) {
RemotingUtils.WriteFlexInt(33, stream);
int RequireLocations_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.RequireLocations.Count, stream);
foreach (Shared::Location item in x.RequireLocations) {
_cx.PutObject(item, stream, false);
}
RemotingUtils.EndLengthPrefix(stream, RequireLocations_length_prefix);
}
if (null != x.ExcludeLocations) {
RemotingUtils.WriteFlexInt(34, stream);
int ExcludeLocations_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
RemotingUtils.WriteInteger(x.ExcludeLocations.Count, stream);
foreach (Shared::Location item in x.ExcludeLocations) {
_cx.PutObject(item, stream, false);
}
RemotingUtils.EndLengthPrefix(stream, ExcludeLocations_length_prefix);
}
if (x.RequireIsFavorite) {
RemotingUtils.WriteFlexInt(35, stream);
RemotingUtils.WriteBoolean(x.RequireIsFavorite, stream);
}
if (x.ExcludeIsFavorite) {
RemotingUtils.WriteFlexInt(36, stream);
RemotingUtils.WriteBoolean(x.ExcludeIsFavorite, stream);
}
if (x.RequireIsBanned) {
RemotingUtils.WriteFlexInt(37, stream);
RemotingUtils.WriteBoolean(x.RequireIsBanned, stream);
}
if (x.ExcludeIsBanned) {
RemotingUtils.WriteFlexInt(38, stream);
RemotingUtils.WriteBoolean(x.ExcludeIsBanned, stream);
}
// Checks HasValue through the comparison with null, so a set value of 0 is still written, while an
// unset value is left out.
if (x.MinPerformanceCount != null) {
RemotingUtils.WriteFlexInt(39, stream);
RemotingUtils.WriteOptionalInteger(x.MinPerformanceCount, stream);
}
if (x.MaxPerformanceCount != null) {
RemotingUtils.WriteFlexInt(40, stream);
RemotingUtils.WriteOptionalInteger(x.MaxPerformanceCount, stream);
}
if (x.MinCompositionDate != null) {
RemotingUtils.WriteFlexInt(41, stream);
// The custom date writer sits inside its own length prefix, which lets Populate drop the prefix
// integer and then call the matching Read.
int MinCompositionDate_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(x.MinCompositionDate, stream);
RemotingUtils.EndLengthPrefix(stream, MinCompositionDate_length_prefix);
}
if (x.MaxCompositionDate != null) {
RemotingUtils.WriteFlexInt(42, stream);
int MaxCompositionDate_length_prefix = RemotingUtils.BeginLengthPrefix(stream);
CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(x.MaxCompositionDate, stream);
RemotingUtils.EndLengthPrefix(stream, MaxCompositionDate_length_prefix);
}
if (x.InvertCompositionDateRange) {
RemotingUtils.WriteFlexInt(43, stream);
RemotingUtils.WriteBoolean(x.InvertCompositionDateRange, stream);
}
// The zero terminator ends the field list, and the while condition in Populate relies on it. No
// field id may therefore be zero.
RemotingUtils.WriteFlexInt(0, stream);
}
/// <summary>
/// Does nothing: criteria objects keep no live binding to a remote peer.
/// </summary>
public void Bind(Object obj)
{
}
public void Unbind(Object obj)
{
}
/// <summary>
/// The criteria type offers no callable methods. Every method id gets a NotSupported status through
/// the callback, and args and pos are never read.
/// </summary>
public void Call(Object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
{
cb_result(Status.NotSupported);
}
/// <summary>
/// Computes a safe starting capacity for a list whose count was read from the stream. Because each
/// element takes at least one byte, the remaining byte count is a bound that keeps a huge count
/// from forcing a huge allocation.
/// </summary>
private static int ListCapacity(int count, byte[] r, int pos)
{
// A negative count can only come from corrupt or inconsistent data, so the read stops with
// InvalidDataException rather than allocating a list or running a loop.
if (count < 0) {
throw new InvalidDataException("Negative element count in stream.");
}
// Example: with count 1000, r.Length 50 and pos 20, the result is Math.Min(1000, 30), which is 30.
// If pos is past the end of the buffer, Math.Max makes the result 0 instead of negative.
return Math.Min(count, Math.Max(0, r.Length - pos));
}
}
}

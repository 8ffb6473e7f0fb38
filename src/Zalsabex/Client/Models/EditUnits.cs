/*
 * Editable field models that sit between broker edit records and the client. Each unit holds up to
 * four layers of one value (base, metadata, local file and user edit), picks which layer is shown
 * and writes changes back. The Init overloads load an info record, choose a starting preference
 * and call ScalarEditUnit._Compute, which sets the preference and the layer the final value is
 * read from, then notifies RootBase.Instance and the Changed action. Setters, revert and
 * checkpoint restore all pass back through _Compute, and Save writes only when property_changed is
 * true. List units keep pending additions and can create name-only FakePerformer objects held in a
 * dictionary passed in by the caller.
 */
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Zalsabex.Client.Models {
	/// <summary>
	/// Date-time field edited as NullDateTime references. DateTime-based info records are converted
	/// on the way in, and the edit value is converted back in Save. _allfieldsrequired is true only
	/// when the unit is built from a required DateTime info, and it decides whether a null edit is
	/// valid.
	/// </summary>
	public class DateTimeEditUnit: EditRefUnit<NullDateTime> {
		private bool _allfieldsrequired;
		/// <summary>
		/// Built straight from NullDateTime infos, so _allfieldsrequired keeps its default false
		/// and a null edit counts as valid.
		/// </summary>
		public DateTimeEditUnit(EditRequiredRefInfo<NullDateTime> e) {
			Init(false,e);
			return;
		}
		public DateTimeEditUnit(EditOptionalRefInfo<NullDateTime> e) {
			Init(false,e);
			return;
		}
		/// <summary>
		/// Maps a nullable DateTime to NullDateTime and keeps null for a missing value, so the
		/// layer presence checks (x != null) still hold after conversion.
		/// </summary>
		public NullDateTime @_(DateTime? d) {
			if (!d.HasValue) {
				return null;
			}
			return new NullDateTime(d.Value);
		}
		/// <summary>
		/// Chains to the private constructor first so _allfieldsrequired is set before Init, then
		/// copies each layer converted. Passing canbase false means Init picks Meta or File, never
		/// Base.
		/// </summary>
		public DateTimeEditUnit(EditRequiredValInfo<DateTime> e): this(true) {
			Init(false,new EditRequiredRefInfo<NullDateTime>{ LocalValue = @_(e.LocalValue), MetadataValue = @_(e.MetadataValue), BaseValue = @_(e.BaseValue), PreferLocalValue = e.PreferLocalValue, EditValue = @_(e.EditValue), Value = @_(e.Value) });
			return;
		}
		public DateTimeEditUnit(EditOptionalValInfo<DateTime> e): this(false) {
			Init(false,new EditOptionalRefInfo<NullDateTime>{ LocalValue = @_(e.LocalValue), MetadataValue = @_(e.MetadataValue), BaseValue = @_(e.BaseValue), PreferLocalValue = e.PreferLocalValue, EditValue = @_(e.EditValue), Value = @_(e.Value) });
			return;
		}
		/// <summary>
		/// Runs the reference Save on a temporary record, then carries ClearEdits, PreferLocalValue
		/// and the converted edit value over into e.
		/// </summary>
		public void Save(EditRequiredVal<DateTime> e) {
			var refedit = new EditRequiredRef<NullDateTime>();
			base.Save(refedit);
			e.ClearEdits = refedit.ClearEdits;
			e.PreferLocalValue = refedit.PreferLocalValue;
			// A null NullDateTime edit becomes a null DateTime?.
			if (refedit.EditValue != null) {
				e.EditValue = refedit.EditValue.ToDateTime();
			} else {
				e.EditValue = null;
			}
			return;
		}
		private DateTimeEditUnit(bool allfieldsrequired) {
			this._allfieldsrequired = allfieldsrequired;
			return;
		}
		/// <summary>
		/// Validity only matters while the user edit is the chosen layer; every other preference is
		/// valid. With Edit chosen, a present value must report AnyEmpty false and IsValid true. A
		/// null value fails for required units and passes for optional ones.
		/// </summary>
		public override bool property_is_valid {
			get {
				if (this.property_preference == EditUnitChoice.Edit) {
					if (this._allfieldsrequired) {
						if (this.property_value_edit == null) {
							return false;
						}
						if (!this.property_value_edit.AnyEmpty && this.property_value_edit.IsValid) {
							return true;
						}
					} else {
						if (this.property_value_edit == null) {
							return true;
						}
						if (!this.property_value_edit.AnyEmpty && this.property_value_edit.IsValid) {
							return true;
						}
					}
					return false;
				}
				return true;
			}
		}
	}
	/// <summary>
	/// Date-time unit that also carries the creation and modification times of an imported file,
	/// exposed as NullDateTime or as null when absent.
	/// </summary>
	public class ImportDateTimeEditUnit: DateTimeEditUnit {
		private DateTime? _fc;
		private DateTime? _fm;
		public ImportDateTimeEditUnit(DateTime? fc,DateTime? fm,EditRequiredValInfo<DateTime> e): base(e) {
			this._fc = fc;
			this._fm = fm;
			return;
		}
		public ImportDateTimeEditUnit(DateTime? fc,DateTime? fm,EditOptionalValInfo<DateTime> e): base(e) {
			this._fc = fc;
			this._fm = fm;
			return;
		}
		public NullDateTime property_file_creation_datetime {
			get {
				if (this._fc.HasValue) {
					return new NullDateTime(this._fc.Value);
				}
				return null;
			}
		}
		public NullDateTime property_file_modification_datetime {
			get {
				if (this._fm.HasValue) {
					return new NullDateTime(this._fm.Value);
				}
				return null;
			}
		}
	}
	/// <summary>
	/// Bool, enum and int units add nothing but constructors. Each calls Init with canbase false,
	/// so the starting preference is Meta or File.
	/// </summary>
	public class BoolEditUnit: EditValUnit<bool> {
		public BoolEditUnit(EditRequiredValInfo<bool> e) {
			Init(false,e);
			return;
		}
		public BoolEditUnit(EditOptionalValInfo<bool> e) {
			Init(false,e);
			return;
		}
	}
	public class EnumEditUnit<T>: EditValUnit<T> where T: struct {
		public EnumEditUnit(EditRequiredValInfo<T> e) {
			Init(false,e);
			return;
		}
		public EnumEditUnit(EditOptionalValInfo<T> e) {
			Init(false,e);
			return;
		}
	}
	public class IntEditUnit: EditValUnit<int> {
		public IntEditUnit(EditRequiredValInfo<int> e) {
			Init(false,e);
			return;
		}
		public IntEditUnit(EditOptionalValInfo<int> e) {
			Init(false,e);
			return;
		}
	}
	/// <summary>
	/// String list unit. onlyaddremove is passed through to EditListUnit, and the second base
	/// argument is fixed to false.
	/// </summary>
	public class StringsEditUnit: EditListUnit<string> {
		public StringsEditUnit(EditListInfo<string> e,bool onlyaddremove): base(onlyaddremove,false) {
			Init(e);
			return;
		}
		/// <summary>
		/// Adds a pending value with case-insensitive replacement: the first pending addition equal
		/// after ToLower is removed, and the new spelling is appended at the end. Example: pending
		/// ["Rock", "Pop"], adding "rock" gives ["Pop", "rock"]. v must be non-null, since ToLower
		/// is called on it.
		/// </summary>
		public void method_add_value_edit(string v) {
			var lower = v.ToLower();
			var i = 0;
			while (i < this._newadds.Count) {
				if (this._newadds[i].Value.ToLower() == lower) {
					this._newadds.RemoveAt(i);
					break;
				}
				i++;
			}
			this._newadds.Add(new EditListUnitItem<string>(this,v,true));
			// Notifies the root after the list change so observers see the new pending addition.
			RootBase.Instance.NotifyChanged(this);
			return;
		}
	}
	/// <summary>
	/// Performer list unit. The fakes dictionary is kept by reference, so performers created here
	/// are visible to anything else holding the same dictionary.
	/// </summary>
	public class PerformersEditUnit: EditListUnit<PerformerLite> {
		private Dictionary<long,FakePerformer> _fakes;
		public PerformersEditUnit(EditListInfo<PerformerLite> e,Dictionary<long,FakePerformer> fakes): base(true,false) {
			this._fakes = fakes;
			Init(e);
			return;
		}
		/// <summary>
		/// Same replace-then-append rule as StringsEditUnit, but compared with ==. Whether an equal
		/// but distinct PerformerLite matches therefore depends on how == is defined for it.
		/// </summary>
		public void method_add_value_edit(PerformerLite v) {
			var i = 0;
			while (i < this._newadds.Count) {
				if (this._newadds[i].Value == v) {
					this._newadds.RemoveAt(i);
					break;
				}
				i++;
			}
			this._newadds.Add(new EditListUnitItem<PerformerLite>(this,v,true));
			RootBase.Instance.NotifyChanged(this);
			return;
		}
		/// <summary>
		/// Returns the first fake whose Name matches exactly (case-sensitive). A new FakePerformer
		/// is created and registered under its PerformerId only when none matches, so asking twice
		/// for one name yields the same object.
		/// </summary>
		public PerformerLite method_create_fake(string name) {
			var fake = (from FakePerformer p in this._fakes.Values
				where p.Name == name
				select p).FirstOrDefault<FakePerformer>();
			if (fake == null) {
				fake = new FakePerformer(name);
				this._fakes[fake.PerformerId] = fake;
			}
			return fake;
		}
	}
	public class CreditsEditUnit: EditListUnit<Credit> {
		private Dictionary<long,FakePerformer> _fakes;
		/// <summary>
		/// Both base flags are true here, unlike PerformersEditUnit.
		/// </summary>
		public CreditsEditUnit(EditListInfo<Credit> e,Dictionary<long,FakePerformer> fakes): base(true,true) {
			this._fakes = fakes;
			Init(e);
			return;
		}
		/// <summary>
		/// Builds a new Credit and removes the first pending addition that == it before appending.
		/// Because the credit is freshly constructed, a match relies on == for Credit comparing
		/// contents rather than identity.
		/// </summary>
		public void method_add_value_edit(PerformerLite performer,string role,CreditType category) {
			var credit = new Credit(performer,role,category);
			var i = 0;
			while (i < this._newadds.Count) {
				if (this._newadds[i].Value == credit) {
					this._newadds.RemoveAt(i);
					break;
				}
				i++;
			}
			this._newadds.Add(new EditListUnitItem<Credit>(this,credit,true));
			RootBase.Instance.NotifyChanged(this);
			return;
		}
		/// <summary>
		/// Same lookup-or-create as PerformersEditUnit.method_create_fake, run against this unit's
		/// fakes dictionary.
		/// </summary>
		public PerformerLite method_create_fake(string name) {
			var fake = (from FakePerformer p in this._fakes.Values
				where p.Name == name
				select p).FirstOrDefault<FakePerformer>();
			if (fake == null) {
				fake = new FakePerformer(name);
				this._fakes[fake.PerformerId] = fake;
			}
			return fake;
		}
	}
	/// <summary>
	/// Name-only performer backed by a new PerformerEdit whose Name edit value is the given name.
	/// Every name and key property returns that name. The rest return null, false, MediaSource.None
	/// or PerformerType.Individual, so it carries no broker, identity, images or statistics.
	/// </summary>
	public class FakePerformer: PerformerLite, PerformerBase, FavoriteLite, ListenLaterLite {
		public Zalsabex.Broker.Api.PerformerEdit Fake = new Zalsabex.Broker.Api.PerformerEdit();
		public FakePerformer(string name) {
			this.Fake.Name.EditValue = name;
			return;
		}
		/// <summary>
		/// Comes from the wrapped PerformerEdit and is the key under which the create-fake methods
		/// register it.
		/// </summary>
		public long PerformerId {
			get {
				return this.Fake.PerformerId;
			}
		}
		public long? ZalsabexPerformerId {
			get {
				return null;
			}
		}
		public Zalsabex.Broker.Api.Broker Broker {
			get {
				return null;
			}
		}
		public MediaSource Source {
			get {
				return MediaSource.None;
			}
		}
		public string Name {
			get {
				return this.Fake.Name.EditValue;
			}
		}
		public string SortKey {
			get {
				return this.Fake.Name.EditValue;
			}
		}
		public string FilterKey {
			get {
				return this.Fake.Name.EditValue;
			}
		}
		public string LastFirstName {
			get {
				return this.Fake.Name.EditValue;
			}
		}
		public string LastFirstSortKey {
			get {
				return this.Fake.Name.EditValue;
			}
		}
		public LocalizedTextLookup LocalizedName {
			get {
				return null;
			}
		}
		public bool IsExportSupported {
			get {
				return false;
			}
		}
		public bool IsComposerExportSupported {
			get {
				return false;
			}
		}
		public string Description {
			get {
				return null;
			}
		}
		public PerformerType Type {
			get {
				return PerformerType.Individual;
			}
		}
		public Image Avatar {
			get {
				return null;
			}
		}
		public int? AvatarCount {
			get {
				return null;
			}
		}
		public Image Photo {
			get {
				return null;
			}
		}
		public int? PhotoCount {
			get {
				return null;
			}
		}
		public bool HasLegacyImage {
			get {
				return false;
			}
		}
		public DataList<string> Tags {
			get {
				return null;
			}
		}
		public DataList<TagLite> PerformerTags {
			get {
				return null;
			}
		}
		public DataList<TagLite> ComposerTags {
			get {
				return null;
			}
		}
		public int? MainPerformerAlbumCount {
			get {
				return null;
			}
		}
		public int? MainPerformerAlbumCountIncludingHidden {
			get {
				return null;
			}
		}
		public int? InterestingWorkCount {
			get {
				return null;
			}
		}
		public int? WorkCount {
			get {
				return null;
			}
		}
		public bool IsClassicalComposer {
			get {
				return false;
			}
		}
		public bool IsPerformerInteresting {
			get {
				return false;
			}
		}
		public bool IsProductionInteresting {
			get {
				return false;
			}
		}
		public bool IsComposerInteresting {
			get {
				return false;
			}
		}
		public bool IsIdentified {
			get {
				return false;
			}
		}
		public bool IsVariousArtists {
			get {
				return false;
			}
		}
		public bool IsUnknownComposer {
			get {
				return false;
			}
		}
		public bool IsNameOnly {
			get {
				return false;
			}
		}
		public ProfileData<bool> IsFavorite {
			get {
				return null;
			}
		}
		public ProfileData<bool> IsBanned {
			get {
				return null;
			}
		}
		public ProfileData<bool> IsListenLater {
			get {
				return null;
			}
		}
		public ProfileData<bool> IsDiscoveryStripHidden {
			get {
				return null;
			}
		}
		/// <summary>
		/// Ignores the profile and always reports false.
		/// </summary>
		public bool GetIsListenLater(Guid profileid) {
			return false;
		}
		public ProfileData<PlayInfo> PlayInfo {
			get {
				return null;
			}
		}
		public ProfileData<int> FavoriteCount {
			get {
				return null;
			}
		}
		public double? PerformerPopularity {
			get {
				return null;
			}
		}
		public double? ComposerPopularity {
			get {
				return null;
			}
		}
		public double? Classicalness {
			get {
				return null;
			}
		}
		public double? Composerness {
			get {
				return null;
			}
		}
		public double? Conductorness {
			get {
				return null;
			}
		}
		public double? Ensembleness {
			get {
				return null;
			}
		}
		public double? Producerness {
			get {
				return null;
			}
		}
		public double? AlbumArtistness {
			get {
				return null;
			}
		}
		public double? Performerness {
			get {
				return null;
			}
		}
		public string BirthPlace {
			get {
				return null;
			}
		}
		public string DeathPlace {
			get {
				return null;
			}
		}
		public NullDate BirthDate {
			get {
				return null;
			}
		}
		public NullDate DeathDate {
			get {
				return null;
			}
		}
		/// <summary>
		/// Handlers are discarded on add and remove, so subscribers are never called.
		/// </summary>
		public event Action<PerformerLite> Changed {
			add {
			}
			remove {
			}
		}
	}
	/// <summary>
	/// Layered value for reference types, where null means a layer has no value. _orig and
	/// _origpref hold the loaded state that property_changed and method_revert compare against.
	/// _cp_edit and _cp_pref hold a separate snapshot for Checkpoint and RestoreCheckpoint.
	/// </summary>
	public class EditRefUnit<T>: ScalarEditUnit where T: class {
		private T _base;
		private T _meta;
		private T _file;
		private T _edit;
		private T _orig;
		private T _cp_edit;
		private EditUnitChoice _cp_pref;
		/// <summary>
		/// Loads the layers and picks the starting preference. Base is chosen only when canbase is
		/// true and the record gives no PreferLocalValue. Otherwise Meta is chosen when a metadata
		/// layer exists and the explicit preference (or the base preference, when unset) is false;
		/// otherwise File. Example: canbase false, a metadata layer, PreferLocalValue null and
		/// BasePreferLocalValue false give Meta.
		/// </summary>
		public void Init(bool canbase,EditRequiredRefInfo<T> e) {
			this.SetLayers(e.HasLocalLayer,e.HasMetadataLayer,e.HasEditLayer);
			this._base = e.BaseValue;
			this._meta = e.MetadataValue;
			this._file = e.LocalValue;
			this._edit = e.EditValue;
			EditUnitChoice pref;
			if (canbase && !e.PreferLocalValue.HasValue) {
				pref = EditUnitChoice.Base;
			} else if (e.HasMetadataLayer && !(e.PreferLocalValue ?? e.BasePreferLocalValue)) {
				pref = EditUnitChoice.Meta;
			} else {
				pref = EditUnitChoice.File;
			}
			// A present edit overrides the chosen preference with Edit inside _Compute. _origpref
			// is read afterwards, so it records that final preference.
			this._Compute(pref,this._edit != null,this._file != null,this._meta != null);
			this._orig = this._edit;
			this._origpref = this._preference;
			return;
		}
		public void Init(bool canbase,EditOptionalRefInfo<T> e) {
			this.SetLayers(e.HasLocalLayer,e.HasMetadataLayer,e.HasEditLayer);
			this._base = e.BaseValue;
			this._meta = e.MetadataValue;
			this._file = e.LocalValue;
			this._edit = e.EditValue;
			EditUnitChoice pref;
			if (canbase && !e.PreferLocalValue.HasValue) {
				pref = EditUnitChoice.Base;
			} else if (e.HasMetadataLayer && !(e.PreferLocalValue ?? e.BasePreferLocalValue)) {
				pref = EditUnitChoice.Meta;
			} else {
				pref = EditUnitChoice.File;
			}
			// In the optional form a ClearBaseValue record also counts as an edit. An explicitly
			// emptied field therefore reloads with Edit chosen and a null edit value, which
			// matches what Save(EditOptionalRef) writes.
			this._Compute(pref,this._edit != null || e.ClearBaseValue,this._file != null,this._meta != null);
			this._orig = this._edit;
			this._origpref = this._preference;
			return;
		}
		public T property_value_base {
			get {
				return this._base;
			}
		}
		public T property_value_file {
			get {
				return this._file;
			}
		}
		public T property_value_meta {
			get {
				return this._meta;
			}
		}
		public T property_value_edit {
			get {
				return this._edit;
			}
			// Assigning any value, null included, forces Edit as both preference and source.
			set {
				this._edit = value;
				this._Compute(null,true,this._file != null,this._meta != null);
				return;
			}
		}
		/// <summary>
		/// Reads the layer _Compute selected. File and Meta each fall back to the other layer when
		/// theirs is null, and Edit or None return the edit value.
		/// </summary>
		public T property_value_final {
			get {
				if (this._currentlyfrom == EditUnitChoice.Base) {
					return this._base;
				}
				if (this._currentlyfrom == EditUnitChoice.File) {
					if (!this.property_has_file) {
						return this._meta;
					}
					return this._file;
				}
				if (this._currentlyfrom == EditUnitChoice.Meta) {
					if (!this.property_has_meta) {
						return this._file;
					}
					return this._meta;
				}
				return this._edit;
			}
		}
		public bool property_has_file {
			get {
				return this._file != null;
			}
		}
		public bool property_has_base {
			get {
				return this._base != null;
			}
		}
		public bool property_has_meta {
			get {
				return this._meta != null;
			}
		}
		public bool property_has_edit {
			get {
				return this._edit != null;
			}
		}
		/// <summary>
		/// With Base or Edit as the source, only that layer counts; otherwise either file or
		/// metadata is enough, matching the fallback in property_value_final.
		/// </summary>
		public bool property_has_final {
			get {
				if (this._currentlyfrom == EditUnitChoice.Base) {
					return this.property_has_base;
				}
				if (this._currentlyfrom == EditUnitChoice.Edit) {
					return this.property_has_edit;
				}
				return this.property_has_file || this.property_has_meta;
			}
		}
		public EditUnitChoice property_preference {
			get {
				return this._preference;
			}
			// Choosing Edit passes hasedit true, so Edit sticks even with a null edit value. Any
			// other choice recomputes the source, and a stored edit no longer forces Edit because
			// hasedit is false.
			set {
				this._Compute(new EditUnitChoice?(value),value == EditUnitChoice.Edit,this._file != null,this._meta != null);
				return;
			}
		}
		/// <summary>
		/// Changed when the preference differs from the loaded one, or when Edit is kept and the
		/// edit value differs from the loaded edit in presence or by Equals. Example: loaded Meta
		/// and still Meta gives false even if an edit value is stored.
		/// </summary>
		public bool property_changed {
			get {
				if (this._preference != this._origpref) {
					return true;
				}
				if (this._preference != EditUnitChoice.Edit) {
					return false;
				}
				if ((this._orig != null) != (this._edit != null)) {
					return true;
				}
				if (this._orig == null) {
					return false;
				}
				return !this._orig.Equals(this._edit);
			}
		}
		/// <summary>
		/// Restores the loaded preference and edit, then recomputes with hasedit taken from the
		/// restored edit.
		/// </summary>
		public void method_revert() {
			this._preference = this._origpref;
			this._edit = this._orig;
			this._Compute(new EditUnitChoice?(this._preference),this._edit != null,this._file != null,this._meta != null);
			return;
		}
		/// <summary>
		/// This snapshot is independent of the loaded state, so reverting and restoring a
		/// checkpoint can land on different states.
		/// </summary>
		internal void Checkpoint() {
			this._cp_edit = this._edit;
			this._cp_pref = this._preference;
			return;
		}
		internal void RestoreCheckpoint() {
			this._preference = this._cp_pref;
			this._edit = this._cp_edit;
			// hasedit follows the restored preference rather than the value, so a checkpointed
			// Edit with a null edit value comes back as Edit.
			this._Compute(new EditUnitChoice?(this._preference),this._preference == EditUnitChoice.Edit,this._file != null,this._meta != null);
			return;
		}
		/// <summary>
		/// Writes nothing for an unchanged unit. File and Meta map to PreferLocalValue true and
		/// false, and Base clears the stored preference. Any non-Edit choice clears edits and
		/// leaves EditValue unset, while Edit writes the edit value without ClearEdits.
		/// </summary>
		public void Save(EditRequiredRef<T> e) {
			if (!this.property_changed) {
				return;
			}
			Eldelin.Debug.WriteInfo("SAVE [req]");
			if (this.property_preference == EditUnitChoice.File) {
				e.PreferLocalValue = true;
			} else if (this.property_preference == EditUnitChoice.Meta) {
				e.PreferLocalValue = false;
			} else if (this.property_preference == EditUnitChoice.Base) {
				e.ClearPreferLocalValue = true;
			}
			if (this.property_preference != EditUnitChoice.Edit) {
				e.ClearEdits = true;
				return;
			}
			e.EditValue = this.property_value_edit;
			return;
		}
		/// <summary>
		/// Unlike the required form, this always sets ClearEdits and writes ClearBaseValue, true
		/// only for Edit. An Edit with a null value therefore saves as an explicit empty.
		/// </summary>
		public void Save(EditOptionalRef<T> e) {
			if (!this.property_changed) {
				return;
			}
			Eldelin.Debug.WriteInfo("SAVE [opt]");
			if (this.property_preference == EditUnitChoice.File) {
				e.PreferLocalValue = true;
			} else if (this.property_preference == EditUnitChoice.Meta) {
				e.PreferLocalValue = false;
			} else if (this.property_preference == EditUnitChoice.Base) {
				e.ClearPreferLocalValue = true;
			}
			e.ClearEdits = true;
			if (this.property_preference == EditUnitChoice.Edit) {
				e.EditValue = this.property_value_edit;
			}
			e.ClearBaseValue = this.property_preference == EditUnitChoice.Edit;
			return;
		}
	}
	/// <summary>
	/// Struct counterpart of EditRefUnit using Nullable&lt;T&gt;, where HasValue marks a layer's
	/// presence. It has no checkpoint, and it treats every state as having a final value. Save has
	/// no Base mapping and writes PreferLocalValue only when both the metadata and local layers
	/// exist.
	/// </summary>
	public class EditValUnit<T>: ScalarEditUnit where T: struct {
		private T? _base;
		private T? _meta;
		private T? _file;
		private T? _edit;
		private T? _orig;
		/// <summary>
		/// Chooses the starting preference by the same rules as EditRefUnit.Init, then records the
		/// result as the loaded state.
		/// </summary>
		public void Init(bool canbase,EditRequiredValInfo<T> e) {
			this.SetLayers(e.HasLocalLayer,e.HasMetadataLayer,e.HasEditLayer);
			this._base = e.BaseValue;
			this._meta = e.MetadataValue;
			this._file = e.LocalValue;
			this._edit = e.EditValue;
			EditUnitChoice pref;
			if (canbase && !e.PreferLocalValue.HasValue) {
				pref = EditUnitChoice.Base;
			} else if (e.HasMetadataLayer && !(e.PreferLocalValue ?? e.BasePreferLocalValue)) {
				pref = EditUnitChoice.Meta;
			} else {
				pref = EditUnitChoice.File;
			}
			this._Compute(pref,this._edit.HasValue,this._file.HasValue,this._meta.HasValue);
			this._orig = this._edit;
			this._origpref = this._preference;
			return;
		}
		public void Init(bool canbase,EditOptionalValInfo<T> e) {
			this.SetLayers(e.HasLocalLayer,e.HasMetadataLayer,e.HasEditLayer);
			this._base = e.BaseValue;
			this._meta = e.MetadataValue;
			this._file = e.LocalValue;
			this._edit = e.EditValue;
			EditUnitChoice pref;
			if (canbase && !e.PreferLocalValue.HasValue) {
				pref = EditUnitChoice.Base;
			} else if (e.HasMetadataLayer && !(e.PreferLocalValue ?? e.BasePreferLocalValue)) {
				pref = EditUnitChoice.Meta;
			} else {
				pref = EditUnitChoice.File;
			}
			this._Compute(pref,this._edit.HasValue || e.ClearBaseValue,this._file.HasValue,this._meta.HasValue);
			this._orig = this._edit;
			this._origpref = this._preference;
			return;
		}
		public T? property_value_base {
			get {
				return this._base;
			}
		}
		public T? property_value_file {
			get {
				return this._file;
			}
		}
		public T? property_value_meta {
			get {
				return this._meta;
			}
		}
		public T? property_value_edit {
			get {
				return this._edit;
			}
			// hasedit true makes _Compute take the Edit branch before the file and metadata flags
			// are read, so the false values passed for them have no effect.
			set {
				this._edit = value;
				this._Compute(null,true,false,false);
				return;
			}
		}
		public T? property_value_final {
			get {
				if (this._currentlyfrom == EditUnitChoice.Base) {
					return this._base;
				}
				if (this._currentlyfrom == EditUnitChoice.File) {
					if (!this.property_has_file) {
						return this._meta;
					}
					return this._file;
				}
				if (this._currentlyfrom == EditUnitChoice.Meta) {
					if (!this.property_has_meta) {
						return this._file;
					}
					return this._meta;
				}
				return this._edit;
			}
		}
		public bool property_has_base {
			get {
				return this._base.HasValue;
			}
		}
		public bool property_has_file {
			get {
				return this._file.HasValue;
			}
		}
		public bool property_has_meta {
			get {
				return this._meta.HasValue;
			}
		}
		public bool property_has_edit {
			get {
				return this._edit.HasValue;
			}
		}
		/// <summary>
		/// Always true, whatever the source layer.
		/// </summary>
		public bool property_has_final {
			get {
				return true;
			}
		}
		public EditUnitChoice property_preference {
			get {
				return this._preference;
			}
			set {
				this._Compute(new EditUnitChoice?(value),value == EditUnitChoice.Edit,this._file.HasValue,this._meta.HasValue);
				return;
			}
		}
		public bool property_changed {
			get {
				if (this._preference != this._origpref) {
					return true;
				}
				if (this._preference != EditUnitChoice.Edit) {
					return false;
				}
				if (this._orig.HasValue != this._edit.HasValue) {
					return true;
				}
				if (!this._orig.HasValue) {
					return false;
				}
				return !this._orig.Value.Equals(this._edit.Value);
			}
		}
		public void method_revert() {
			this._preference = this._origpref;
			this._edit = this._orig;
			this._Compute(new EditUnitChoice?(this._preference),this._edit.HasValue,this._file.HasValue,this._meta.HasValue);
			return;
		}
		/// <summary>
		/// With only one of the metadata and local layers present, a File or Meta choice sends no
		/// preference. The rest follows the required reference Save.
		/// </summary>
		public void Save(EditRequiredVal<T> e) {
			if (!this.property_changed) {
				return;
			}
			if (this._layers.HasFlag(SupportedLayers.Metadata) && this._layers.HasFlag(SupportedLayers.Local)) {
				if (this.property_preference == EditUnitChoice.File) {
					e.PreferLocalValue = true;
				} else if (this.property_preference == EditUnitChoice.Meta) {
					e.PreferLocalValue = false;
				}
			}
			if (this.property_preference != EditUnitChoice.Edit) {
				e.ClearEdits = true;
				return;
			}
			e.EditValue = this.property_value_edit;
			return;
		}
		/// <summary>
		/// Same preference rule as the required form. Like EditRefUnit's optional Save, it always
		/// clears edits and sets ClearBaseValue only for Edit.
		/// </summary>
		public void Save(EditOptionalVal<T> e) {
			if (!this.property_changed) {
				return;
			}
			if (this._layers.HasFlag(SupportedLayers.Metadata) && this._layers.HasFlag(SupportedLayers.Local)) {
				if (this.property_preference == EditUnitChoice.File) {
					e.PreferLocalValue = true;
				} else if (this.property_preference == EditUnitChoice.Meta) {
					e.PreferLocalValue = false;
				}
			}
			e.ClearEdits = true;
			if (this.property_preference == EditUnitChoice.Edit) {
				e.EditValue = this.property_value_edit;
			}
			e.ClearBaseValue = this.property_preference == EditUnitChoice.Edit;
			return;
		}
	}
	/// <summary>
	/// Shared selection state: _preference is the layer the user chose, _currentlyfrom is the layer
	/// the final value is actually read from, and _origpref is the preference at load. _layers
	/// starts as All until SetLayers replaces it.
	/// </summary>
	public class ScalarEditUnit {
		protected SupportedLayers _layers = SupportedLayers.All;
		protected EditUnitChoice _preference;
		protected EditUnitChoice _currentlyfrom;
		protected EditUnitChoice _origpref;
		internal Action Changed;
		public void SetLayers(SupportedLayers layers) {
			this._layers = layers;
			return;
		}
		/// <summary>
		/// Rebuilds the flags from None, so a layer not passed here is dropped even if it was set
		/// before.
		/// </summary>
		public void SetLayers(bool haslocallayer,bool hasmetadatalayer,bool haseditlayer) {
			this._layers = SupportedLayers.None;
			if (haslocallayer) {
				this._layers |= SupportedLayers.Local;
			}
			if (hasmetadatalayer) {
				this._layers |= SupportedLayers.Metadata;
			}
			if (haseditlayer) {
				this._layers |= SupportedLayers.Edit;
			}
			return;
		}
		/// <summary>
		/// pref replaces the stored preference only when given. A present edit wins and forces Edit
		/// for both fields. File and Meta pick their own layer when present, else the other, else
		/// None. Anything else, including Edit without an edit, reads from Base. Example:
		/// preference Meta with hasmeta false and hasfile true gives File as the source.
		/// </summary>
		protected void _Compute(EditUnitChoice? pref,bool hasedit,bool hasfile,bool hasmeta) {
			if (pref != null) {
				this._preference = pref.Value;
			}
			if (hasedit) {
				this._currentlyfrom = EditUnitChoice.Edit;
				this._preference = EditUnitChoice.Edit;
			} else if (this._preference == EditUnitChoice.File) {
				if (!hasfile && !hasmeta) {
					this._currentlyfrom = EditUnitChoice.None;
				} else {
					this._currentlyfrom = (hasfile ? EditUnitChoice.File : EditUnitChoice.Meta);
				}
			} else if (this._preference == EditUnitChoice.Meta) {
				if (!hasfile && !hasmeta) {
					this._currentlyfrom = EditUnitChoice.None;
				} else {
					this._currentlyfrom = (hasmeta ? EditUnitChoice.Meta : EditUnitChoice.File);
				}
			} else {
				this._currentlyfrom = EditUnitChoice.Base;
			}
			// Notification runs on every call, even when nothing changed: first to the root, then
			// to the Changed action, which is copied to a local before the null check.
			RootBase.Instance.NotifyChanged(this);
			var action = this.Changed;
			if (action == null) {
				return;
			}
			action();
			return;
		}
		public EditUnitChoice property_currently_from {
			get {
				return this._currentlyfrom;
			}
		}
		/// <summary>
		/// Default validity, which DateTimeEditUnit overrides.
		/// </summary>
		public virtual bool property_is_valid {
			get {
				return true;
			}
		}
	}
}

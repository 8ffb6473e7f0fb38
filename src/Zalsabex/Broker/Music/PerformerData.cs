/*
 * Builds a performer's view from fetched metadata (biography, classical biography, relationships,
 * images, related URLs), then applies an overlay that can clear, replace, add to or remove from
 * those values. The constructor does all the work once, and the public properties cannot be
 * changed from outside afterwards. BaseData lazily rebuilds the same performer without the
 * overlay, so callers can see what metadata alone gives.
 */
using System.Linq;
using Base;
using Eldelin.Msg.Metadata;

namespace Zalsabex.Broker.Music
{
    public class PerformerData : PerformerLiteData
    {
        /// <summary>
        /// The constructor arguments are kept so BaseData can rebuild this performer with the same
        /// inputs but no overlay.
        /// </summary>
        private readonly MusicDb.LocalPerformer _local;
        private readonly Performer _metadata;
        private readonly MusicDb.PerformerOverlay _overlay;
        private readonly LibrarySettings _settings;
        private readonly ImageCollection _images;

        public PerformerData(
            ImageCollection images,
            LibrarySettings settings,
            MusicDb.LocalPerformer local,
            Performer metadata,
            MusicDb.PerformerOverlay overlay) : base(images, settings, local, metadata, overlay)
        {
            _images = images;
            _settings = settings;
            _local = local;
            _metadata = metadata;
            _overlay = overlay;

            // Without metadata the lists start empty rather than null, so the overlay steps below
            // can Concat onto them with no null check.
            if (metadata != null)
            {
                if (metadata.Biography != null)
                {
                    Biography = new Zalsabex.Broker.Api.Biography
                    {
                        Text = metadata.Biography.Text,
                        Author = metadata.Biography.Author
                    };
                }

                if (metadata.ClassicalBiography != null)
                {
                    ClassicalBiography = new Zalsabex.Broker.Api.Biography
                    {
                        Text = metadata.ClassicalBiography.Text,
                        Author = metadata.ClassicalBiography.Author
                    };
                }

                Relationships = (from x in metadata.Relationships select new PerformerRelationshipData(x)).ToArray();
                Images = metadata.Images;
                RelatedUrls = (from x in metadata.RelatedUrls select new RelatedUrlData(x)).ToArray();
            }
            else
            {
                Relationships = new System.Collections.Generic.List<PerformerRelationshipData>();
                Images = new System.Collections.Generic.List<Eldelin.Msg.Metadata.Image>();
                RelatedUrls = new System.Collections.Generic.List<RelatedUrlData>();
            }

            if (overlay != null)
            {
                // A null flag counts as false. Clearing runs before replacing, so an overlay that
                // sets the flag and a new biography ends with the overlay's biography, and one
                // that sets only the flag ends with null.
                if (overlay.ClearBaseBiography ?? false)
                {
                    Biography = null;
                }

                if (overlay.Biography != null)
                {
                    Biography = overlay.Biography.ToApi();
                }

                if (overlay.ClearBaseClassicalBiography ?? false)
                {
                    ClassicalBiography = null;
                }

                if (overlay.ClassicalBiography != null)
                {
                    ClassicalBiography = overlay.ClassicalBiography.ToApi();
                }

                if (overlay.ClearBaseRelationships ?? false)
                {
                    // The clear comes before add/remove, so added entries survive it: base {A,B},
                    // clear, add {C} gives {C}.
                    Relationships = new PerformerRelationshipData[] { };
                }

                // Base entries become the overlay's additions minus its removals. For example,
                // base [A,B], add [B,C], remove [A] concatenates to [A,B,B,C], filters to [B,B,C]
                // and ends as [B,C] after Distinct. An entry in both lists is dropped, because
                // removal is applied after the concat. Matching relies on the wrapper type's own
                // equality.
                if (overlay.AddRelationships.Count + overlay.RemoveRelationships.Count > 0)
                {
                    var adds = from x in overlay.AddRelationships select new PerformerRelationshipData(x);
                    var rms = overlay.RemoveRelationships.Select(x => new PerformerRelationshipData(x)).ToSet();

                    Relationships = Relationships.Concat(adds).Where(x => !rms.Contains(x)).Distinct().ToArray();
                }

                if (overlay.ClearBaseRelatedUrls ?? false)
                {
                    RelatedUrls = new RelatedUrlData[] { };
                }

                // Same add, remove and dedupe order as for relationships, applied to related URLs.
                if (overlay.AddRelatedUrls.Count + overlay.RemoveRelatedUrls.Count > 0)
                {
                    var adds = overlay.AddRelatedUrls.Select(x => new RelatedUrlData(x));
                    var rms = overlay.RemoveRelatedUrls.Select(x => new RelatedUrlData(x)).ToSet();

                    RelatedUrls = RelatedUrls.Concat(adds).Where(x => !rms.Contains(x)).Distinct().ToArray();
                }

            }
        }

        /// <summary>
        /// The first call builds the view and caches it. Later calls return that cached copy. With
        /// no local performer this returns the instance itself, overlay included.
        /// </summary>
        public PerformerData BaseData
        {
            get
            {
                if (_basedata != null)
                {
                    return _basedata;
                }

                if (_local != null)
                {
                    // A null overlay skips every overlay step in the constructor, leaving only the
                    // metadata-derived values.
                    return _basedata = new PerformerData(_images, _settings, _local, _metadata, null);
                }

                return this;
            }
        }

        public MusicDb.LocalPerformer Local => _local;
        public MusicDb.PerformerOverlay Overlay => _overlay;
        public Performer Metadata => _metadata;
        private PerformerData _basedata;

        public Zalsabex.Broker.Api.Biography Biography { get; private set; }
        public Zalsabex.Broker.Api.Biography ClassicalBiography { get; private set; }
        public System.Collections.Generic.IList<PerformerRelationshipData> Relationships { get; private set; }
        public System.Collections.Generic.IList<Eldelin.Msg.Metadata.Image> Images { get; private set; }
        public System.Collections.Generic.IList<RelatedUrlData> RelatedUrls { get; private set; }
    }

}

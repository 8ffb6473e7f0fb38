/*
 * Base for the broker's tag detail objects, binding a library tag to the profile that views it.
 * Most properties read straight through to the wrapped tag. The sample images live in a shared
 * list that Update reconciles with the tag's accumulated images, capped at four. GetImages
 * recomputes the full image set inside Post and answers on the client context. Deleted and Changed
 * are routed through SharedObject's handler methods using static event keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Base;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    /// <summary>
    /// SELFTYPE is the concrete subclass, passed on to SharedObject so callbacks such as the one in
    /// Image receive it as self.
    /// </summary>
    public class LibraryTagDetails<SELFTYPE> : SharedObject<SELFTYPE, MediaThread>, Music.LibraryTagDetails
        where SELFTYPE : LibraryTagDetails<SELFTYPE>
    {
#region Private

        protected readonly Library _library;
        protected readonly Profile _profile;
        private readonly LibraryTag _tag;
        private Api.Image _image;

        /// <summary>
        /// Holds at most four images, since Update only adds while the count is below four; it is
        /// exposed directly as SampleImages.
        /// </summary>
        private readonly SharedList<Api.Image> _sample_images = new SharedList<Api.Image>();

        /// <summary>
        /// Static, so each closed type such as LibraryExplicitTagDetails gets one key object shared
        /// by all its instances.
        /// </summary>
        private static readonly Event<Action<Tag>> DeletedEvent = new Event<Action<Tag>>();
        private static readonly Event<Action<Api.TagLite>> ChangedEvent = new Event<Action<Api.TagLite>>();
#endregion

#region Protected

        public LibraryTagDetails(Library library, Profile profile, LibraryTag tag)
        {
            _library = library;
            _tag = tag;
            _profile = profile;
            _image = null;

            Update();
        }

        public void Update()
        {
            HashSet<Api.Image> images = new HashSet<Api.Image>();
            // Fresh sets on each call, so images from an earlier run never enter the comparison
            // below.
            HashSet<LibraryTag> visited = new HashSet<LibraryTag>();

            _tag.AccumulateImages(_library, _profile, images, visited);

            // Drops only samples that no longer belong to the tag; surviving ones keep their
            // positions, so the visible samples change as little as possible.
            _sample_images.RemoveAll((x) => { return !images.Contains(x); });

            // Tops the list up to four from what remains, in unspecified HashSet order. Example:
            // with samples A,B and images {A,B,C,D,E}, drawing A or B just removes it from the
            // set, and the loop ends once two of C, D, E are added.
            while (_sample_images.Count < 4 && images.Count > 0)
            {
                var image = images.First();

                images.Remove(image);

                if (!_sample_images.Contains(image))
                    _sample_images.Add(image);
            }
        }

        public LibraryTag LibraryTag
        {
            get
            {
                return _tag;
            }
        }
#endregion

#region Tag

        public Sooid TagId { get { return _tag.TagId; } }

        public Broker.Api.Broker Broker
        {
            get { return Zalsabex.Broker.Modules.Core.Api; }
        }

        public string Name
        {
            get
            {
                return _tag.Name;
            }
        }

        public string Description
        {
            get
            {
                return _tag.Description;
            }
        }

        public string FilterKey
        {
            get
            {
                return _tag.FilterKey;
            }
        }

        public string SortKey
        {
            get
            {
                return _tag.SortKey;
            }
        }

        /// <summary>
        /// The profile stored on the tag itself, which can differ from ViewerProfile, the one these
        /// details were built for.
        /// </summary>
        public Profile Profile
        {
            get
            {
                return _tag.Profile;
            }
        }

        public Profile ViewerProfile
        {
            get { return _profile; }
        }

        DataList<Api.TagLite> Api.TagLite.Tags
        {
            get { return ((Api.TagLite)_tag).Tags; }
        }

        public Api.Image Image
        {
            get
            {
                // Read goes through SharedObject; _image is set to null in the constructor and
                // nowhere else here.
                return Read((self) => { return self._image; });
            }
        }

        public DateTime CreatedTime
        {
            get
            {
                return _tag.CreatedTime;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return _tag.ModifiedTime;
            }
        }

        public bool IsReadOnly
        {
            get { return _tag.IsReadOnly; }
        }

        public bool IsDeletable
        {
            get { return _tag.IsDeletable; }
        }

        public bool IsAvailable
        {
            get { return _tag.IsAvailable; }
        }

        public string Type
        {
            get { return _tag.Type; }
        }

        public string Subtype
        {
            get { return _tag.Subtype; }
        }

        public DataList<Api.Image> SampleImages
        {
            get
            {
                return _sample_images;
            }
        }

        public void GetImages(int max_count, ResultCallback<IList<Api.Image>> cb_result)
        {
            // Accumulates every image into a new set rather than reusing the samples, and passes a
            // list copy to the callback.
            Post((clientcx) =>
            {
                HashSet<Api.Image> images = new HashSet<Api.Image>();
                HashSet<LibraryTag> visited = new HashSet<LibraryTag>();

                _tag.AccumulateImages(_library, _profile, images, visited);

                clientcx.Post(() =>
                {
                    cb_result(new Result<IList<Api.Image>>(images.ToList()));
                });
            });
        }

#endregion

#region Events

        private void OnDeleted()
        {
            FireEvent<Action<Tag>>(DeletedEvent, (h) => { h(this); });
        }

        public event Action<Tag> Deleted
        {
            add { AddHandler(DeletedEvent, value); }
            remove { RemoveHandler(DeletedEvent, value); }
        }

        public void OnChanged()
        {
            // WriteBarrier runs before any Changed handler is invoked with this object.
            WriteBarrier();

            FireEvent<Action<Api.TagLite>>(ChangedEvent, (h) => { h(this); });
        }

        public event Action<Api.TagLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
#endregion
    }
}

/*
 * Picks a folder image for each queued album and records its image id on the album's database
 * entry, one album at a time. The library calls AddAlbum and RemoveAlbum during a mutation and
 * then EndMutation, which starts the queue only if something changed. A one-shot timer set up in
 * the constructor also starts it. _SpinQueue takes one album and hands it to
 * _ImportBestFolderImage, and that call's completion callback posts the next spin, so at most one
 * import is in flight. GetBestFolderImage chooses the candidate, and the image data is imported
 * first when the chosen aux file has no image id yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Storage;

namespace Eldelin.Broker.Music
{
    public class LibraryFolderImages : IDisposable
    {
        private readonly State _state;
        private readonly Library _library;
        private bool _isdisposed;
        /// <summary>
        /// Albums waiting to be processed. Because this is a set, adding an album that is already
        /// queued leaves one entry, while _totalitems still counts the addition again.
        /// </summary>
        private readonly HashSet<LibraryAlbum> _workq = new();
        /// <summary>
        /// Calls to _SpinQueue before this moment do nothing. The constructor sets it ten seconds
        /// ahead, and its timer moves it back to the moment the timer fires.
        /// </summary>
        private DateTime _starttime;
        /// <summary>
        /// _totalitems counts albums added since the counters were last reset, and _completeditems
        /// counts those finished; both return to 0 when they meet.
        /// </summary>
        private int _totalitems;
        private int _completeditems;

        /// <summary>
        /// Set by any queue change and by the startup timer, so EndMutation only spins when there
        /// is new work to look at.
        /// </summary>
        private bool _dirty;

        //used from _SpinQueue, which is always called from state thread
        private bool _inprogress;

        public LibraryFolderImages(State state, Library library)
        {
            _state = state;
            _library = library;

            // The timer is registered on the thread running the constructor, so the first spin
            // runs there.
            var ct = CallingThread.Current;
            _starttime = DateTime.Now + TimeSpan.FromSeconds(10);

            // Until this fires, _starttime lies in the future and every _SpinQueue call returns
            // early. Firing removes that delay and starts processing whatever was queued in the
            // meantime.
            ct.AddOneShotTimer(1000, () =>
            {
                _starttime = DateTime.Now;
                _dirty = true;
                _SpinQueue();
            });
        }

        /// <summary>
        /// Only sets the flag. An import already under way still runs to the end, but its callback
        /// then returns without counting it or posting another spin, so the queue stops.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed) return;
            _isdisposed = true;
        }

        public static bool SupportsFormat(LibraryAlbum album)
        {
            return true;
        }

        public void AddAlbum(LibraryMutationEnv env, LibraryAlbum album)
        {
            if (_isdisposed) return;

            _workq.Add(album);
            _totalitems++;
            _dirty = true;
        }

        public void RemoveAlbum(LibraryMutationEnv env, LibraryAlbum album)
        {
            if (_isdisposed) return;

            // The total is lowered only when the album was still waiting. An album already taken
            // by _SpinQueue stays counted and is finished by its callback.
            if (_workq.Remove(album)) _totalitems--;
            _dirty = true;
        }

        public void EndMutation()
        {
            if (_isdisposed) return;

            if (_dirty)
            {
                _dirty = false;
                _SpinQueue();
            }
        }

        private bool _CanProceed
        {
            get { return true; }
        }

        /// <summary>
        /// The guards make the call a no-op when the instance is disposed, the queue is empty, the
        /// start time has not come or an import is running. Pending work then waits for the next
        /// EndMutation or completion callback.
        /// </summary>
        private void _SpinQueue()
        {
            if (_isdisposed) return;

            if (!_CanProceed) return;
            if (_workq.Count == 0) return;
            if (DateTime.Now < _starttime) return;
            if (_inprogress) return;

            // HashSet enumeration order is unspecified, so albums are not processed in the order
            // they were added.
            var akey = _workq.First();
            _workq.Remove(akey);
            _inprogress = true;

            // This callback is the only place _inprogress is cleared, so _ImportBestFolderImage
            // must call it exactly once on every path. With 3 albums queued, completions bring
            // _completeditems to 1, 2 and then 3, and at 3 both counters reset to 0.
            _ImportBestFolderImage(akey, delegate
                {
                    if (_isdisposed)
                        return;
                    _completeditems++;
                    if (_completeditems == _totalitems)
                        _completeditems = _totalitems = 0;
                    _inprogress = false;
                    // Posting instead of calling directly runs the next album in a later turn of
                    // the calling thread rather than nesting it inside this callback.
                    CallingThread.Current.Post(_SpinQueue);
                });
        }
        
        /// <summary>
        /// Measures the width-height difference relative to the width. For example, 1000x900 gives
        /// 100/1000 = 0.10, which counts as square, while 1000x800 gives 0.20, which does not.
        /// Because it divides by width, 900x1000 comes out as 100/900 ≈ 0.11.
        /// </summary>
        private bool _IsRoughlySquare(LibraryAuxFile af)
        {
            var x = af.ImageProperties.Value.Width;
            var y = af.ImageProperties.Value.Height;
            
            var squish = (Math.Abs((double)x - (double)y) / x);
            
            return squish < 0.15;
        }
        
        /// <summary>
        /// Compares pixel area strictly, so on a tie the image already chosen is kept.
        /// </summary>
        private bool _IsBiggerThan(LibraryAuxFile a, LibraryAuxFile b)
        {
            var xa = a.ImageProperties.Value.Width;
            var ya = a.ImageProperties.Value.Height;

            var area_a = xa * ya;
            
            var xb = b.ImageProperties.Value.Width;
            var yb = b.ImageProperties.Value.Height;

            var area_b = xb * yb;
            
            return area_a > area_b;
        }

        /// <summary>
        /// Any acceptable roughly square image beats any rectangular one, whatever their sizes.
        /// Within each group the largest area wins, and null means there is no candidate.
        /// </summary>
        private LibraryAuxFile GetBestFolderImage(LibraryAlbum album)
        {
            LibraryAuxFile best_square = null;
            LibraryAuxFile best_rect = null;

            // Counts every image aux file, whatever its image type.
            var front_cover_count = album.AuxFiles.Count(x => x.Type == MusicDb.AuxFileType.Image);
            
            foreach (var af in album.AuxFiles)
            {
                // Files over 16 MiB (16,777,216 bytes) are never chosen.
                if (af.FileSize > (1024 * 1024 * 16))
                    continue;

                if (af.Type != MusicDb.AuxFileType.Image)
                    continue;

                // When the album has two or more image aux files, only front covers are
                // considered. With just one, that image is accepted whatever its type.
                if (af.ImageProperties.Value.Type != AuxFileImageType.FrontCover && front_cover_count > 1)
                    continue;

                if (_IsRoughlySquare(af))
                {
                    if (best_square == null || _IsBiggerThan(af, best_square))
                        best_square = af;
                } 
                else 
                {
                    if (best_rect == null || _IsBiggerThan(af, best_rect))
                        best_rect = af;
                }
            }

            return best_square ?? best_rect;
        }

        /// <summary>
        /// True when the album's stored folder image differs from what GetBestFolderImage picks
        /// now. That covers a stored image with no candidate, a candidate not yet imported, no
        /// stored image, or a different image id.
        /// </summary>
        public bool NeedsBetterFolderImage(LibraryAlbum album)
        {
            var af = GetBestFolderImage(album);

            if (af == null)
                return album.FolderImage != null;

            if (af.ImageProperties.Value.ImageId == null)
                return true;

            if (album.FolderImage == null)
                return true;

            if (album.FolderImage.ImageId != af.ImageProperties.Value.ImageId.Value)
            {
                return true;
            }

            return false;
        }

        private void _ImportBestFolderImage(LibraryAlbum album, System.Action cb_done)
        {
            // Writes a cloned album record with the new id, which may be null to clear it. If the
            // album is no longer in the database, nothing is written, but cb_done is still called.
            Action<long?> set_image_id_and_finish = (imageid) =>
            {
                MusicDb.LocalAlbum file;
                if (_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out file, true))
                {
                    Debug.WriteTrace("[music/folderimages] set best folderimage for {0} to {1}", album, imageid);

                    file = (MusicDb.LocalAlbum)file.Clone();
                    file.BestFolderImageId = imageid;
                    _library.UpdateAlbum(file, null, null);
                }
                cb_done();
            };
            
            var best = GetBestFolderImage(album);

            // no cover ...
            if (best == null)
            {
                set_image_id_and_finish(null);
                return;
            }
            
            // A candidate without an image id has not been imported yet. Its bytes are read from
            // its storage backend and added to the image store, the new id is written to a clone
            // of the aux file record, and only then is the id set on the album.
            if (best.ImageProperties.Value.ImageId == null)
            {
                var localstoragebackend = _state.Storage.GetStorageBackendById(best.LocationId);

                // With no backend for the file's location, the album record is left unchanged and
                // the queue moves on.
                if (localstoragebackend == null)
                {
                    cb_done();
                    return;
                }

                ImportUtils.LoadImageData(localstoragebackend, TinySooid.Get(best.FileKey), delegate(ByteBuffer bb)
                    {
                        if (bb == null)
                        {
                            Debug.WriteWarning("[music/folderimages] while updating folder image for {0}, couldn't load image data", album);
                            cb_done();
                            return;
                        }

                        _state.Images.AddImage(bb, delegate(Result<Image> result)
                            {
                                if (!result.IsSuccess)
                                {
                                    Debug.WriteWarning("[music/folderimages] while updating folder image for {0}, couldn't import image: {1}", album, result);
                                    cb_done();
                                    return;
                                }

                                MusicDb.LocalAuxFile file;
                                // If the aux file record is no longer in the database when the
                                // import finishes, the album is left unchanged.
                                if (_library.Database.TryGetValue(TinySooid.Get(best.AuxFileId), out file, true))
                                {

                                    file = (MusicDb.LocalAuxFile)file.Clone();
                                    file.ImageProperties.ImageId = result.Value.ImageId;
                                    _library.UpdateAuxFile(file);
                                }
                                else
                                {
                                    Debug.WriteWarning("[music/folderimages] no auxfile for {0} ({1}) (???)", best.AuxFileId,
                                        TinySooid.Get(best.AuxFileId));
                                    cb_done();
                                    return;
                                }

                                set_image_id_and_finish(result.Value.ImageId);
                            });
                    });
                
                return;
            }
            
            // The image was already imported, so its existing id is written straight away.
            set_image_id_and_finish(best.ImageProperties.Value.ImageId.Value);
        }

    }
}

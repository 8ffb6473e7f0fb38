/*
 * Renders share cards as bitmaps: an album or show card, an artist card and a track card. Each
 * card is built in two passes. The first lays out text and sub-images and adds their heights to a
 * running total, then a canvas of that height is made and everything is drawn top to bottom with
 * x/y cursors. GenSpeechBubble, GenGenreBubble, LayoutCredits and LayoutGenres produce pieces
 * whose sizes feed that total before any drawing. Masked show covers are cached per album id in a
 * static dictionary that a lazily started timer disposes and empties, with _timerLock shared by
 * both sides.
 */
using Base;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Util = Eldelin.Utils;
using Fonts = Caltevia;
using Meltelio;

namespace Zalsabex.Sharing
{
    using AppEnvironment = Zalsabex.AppEnvironment;

    public class ImageGenerator
    {
        /// <summary>
        /// Maps an album id to its masked show cover. The dictionary owns these bitmaps, since
        /// ClearShowCoverCache disposes them. Every read and write happens under _timerLock.
        /// </summary>
        static Dictionary<long, Bitmap> _showCoverCache = new Dictionary<long, Bitmap>();
        /// <summary>
        /// Set once by EnsureCacheTimer and never replaced; holding it in a static field keeps the
        /// timer object referenced for the life of the process.
        /// </summary>
        static Timer _cacheClearTimer = null;
        /// <summary>
        /// Serializes timer creation, cache lookups and inserts, and the periodic clear. The card
        /// generators also hold it while composing a cached show cover, so a clear cannot dispose
        /// that bitmap in the middle of the compose.
        /// </summary>
        static readonly object _timerLock = new object();
        
        const int _dateFontSize = 14;
        const int _songFontSize = 21;
        const int _albumArtistFontSize = 18;
        const int _byFontSize = 14;
        const int _reviewFontSize = 14;
        const int _reviewerFontSize = 12;
        const int _reviewMaxLines = 8;
        const int _quoteFontSize = 15;
        const int _nameFontSize = 10;
        const int _star_offset = 6;
        const int _artistFontSize = 28;
        const int _coverHorizPadding = 15; // The pad between the cover and text
        /// <summary>
        /// Width of every card. With _bordersize on both sides, the content width used throughout
        /// is 512 - 2*30 = 452.
        /// </summary>
        const int _overallwidth = 512;
        const int _coversize = 190; // Size of cover to the left of text
        const int _bordersize = 30;
        const int _bottompad = 15;
        /// <summary>
        /// Worked value: 512 - 60 - 190 - 15 = 247 pixels, the text column to the right of a
        /// 190-pixel cover. The literal 512 matches _overallwidth.
        /// </summary>
        const int _sidetextwidth = 512 - 2 * _bordersize - _coversize - _coverHorizPadding;
        const int _sectionpad = 20;
        const int _creditxpad = 20;
        const int _creditypad = 5;
        const int _genrebubblepad = 10;
        const int _showDateLocationFontSize = 14;

        const uint _quoteColor = 0xFF333333;
        const uint _nameColor = 0xFF7A6C61;

        // Cache clear timer interval: 3 minutes in milliseconds
        private const int CACHE_CLEAR_INTERVAL_MS = 180000;

        /// <summary>
        /// Every member is static, so an instance carries no state and is not needed to call any
        /// generator.
        /// </summary>
        public ImageGenerator()
        {

        }

        /// <summary>
        /// The null check runs inside the lock, so concurrent first calls still create a single
        /// timer. The first clear fires CACHE_CLEAR_INTERVAL_MS after creation and then repeats at
        /// that interval.
        /// </summary>
        private static void EnsureCacheTimer()
        {
            lock (_timerLock)
            {
                if (_cacheClearTimer == null)
                {
                    _cacheClearTimer = new Timer(ClearShowCoverCache, null, CACHE_CLEAR_INTERVAL_MS, CACHE_CLEAR_INTERVAL_MS);
                    Base.Log.WriteDebug("[sharing] Started show cover cache clear timer (5 minutes)");
                }
            }
        }

        /// <summary>
        /// Runs as the timer callback on a thread-pool thread. It disposes each cached bitmap
        /// before emptying the dictionary. Any show cover returned earlier is therefore disposed by
        /// the next tick unless its user holds _timerLock while using it, as the card generators
        /// do.
        /// </summary>
        private static void ClearShowCoverCache(object state)
        {
            lock (_timerLock)
            {
                if (_showCoverCache.Count > 0)
                {
                    Base.Log.WriteDebug($"[sharing] Clearing show cover cache ({_showCoverCache.Count} items)");
                    foreach (var bitmap in _showCoverCache.Values)
                    {
                        bitmap?.Dispose();
                    }
                    _showCoverCache.Clear();
                }
            }
        }

        /// <summary>
        /// Returns a _coversize square built in three steps: a BoxBlur-ed cover scaled onto an
        /// opaque black base, a smaller copy of the cover on top, then a mask whose alpha is
        /// snapped to on/off. The cache key is albumId alone, so a later call with the same id
        /// returns the stored bitmap whatever cover is passed. The returned bitmap stays owned by
        /// the cache, so callers must not dispose it.
        /// </summary>
        public static Bitmap GenShowCoverWithCutout(long albumId, Bitmap cover)
        {
            EnsureCacheTimer();
            
            lock (_timerLock)
            {
                // The lock covers only this lookup and the final insert. The image work between
                // them runs without it unless the caller already holds _timerLock.
                if (_showCoverCache.TryGetValue(albumId, out Bitmap cachedResult))
                {
                    return cachedResult;
                }
            }
            
            // BoxBlur and EnsureXXXA are applied to the DeepClone result rather than to the cover
            // argument, which the caller goes on to use.
            Bitmap showcover_underlay = cover.DeepClone();
            showcover_underlay.BoxBlur(5);
            showcover_underlay.EnsureXXXA();

            // Opaque black base (alpha 255), so any area the scaled, blurred image does not cover
            // stays black instead of transparent after masking.
            Bitmap showcover_underlay_scale = new Bitmap(_coversize, _coversize, 4);
            showcover_underlay_scale.FillRGBA(0, 0, 0, 255, 0, 0, -1, -1);
            // The blurred clone is scaled to exactly 190x190 and composed at the origin. The clone
            // is then disposed and the base becomes the working underlay.
            showcover_underlay.Scale(_coversize, _coversize);
            showcover_underlay_scale.Compose(showcover_underlay, 0, 0, 255);
            showcover_underlay.Dispose();
            showcover_underlay = showcover_underlay_scale;

            // The second copy is fit into 133x133 and composed at offset (28, 28), reusing
            // _artistFontSize as the offset. A square 133 result ends at 161, leaving 29 pixels of
            // underlay on the far side.
            Bitmap showcover_overlay = cover.DeepClone();
            showcover_overlay.EnsureXXXA();
            showcover_overlay.ScaleFitBox(133, 133);

            // Compositing 133x133 oversized image on the 190x190 underlay.
            showcover_underlay.Compose(
                showcover_overlay,
                _artistFontSize,
                _artistFontSize,
                255);

            showcover_overlay.Dispose();

            // getting the mask...
            // alpha of the mask image can be bleed out since it's mobile PNG8 image resized by the UI.
            // force filter by the alpha 
            Bitmap mask = Bitmap.FromFile(AppEnvironment.PathForResource("show_mask_480.png"));
            // The mask is fit to the 190 box so its pixels line up with the underlay passed to
            // ApplyMask.
            mask.EnsureXXXA();
            mask.ScaleFitBox(_coversize, _coversize);

            unsafe
            {
                byte* maskPtr = mask.Buffer.Data;
                // Reads each pixel's fourth byte as alpha (4 bytes per pixel, rows Stride bytes
                // apart) and snaps it to 0 or 255. For example, 127 becomes 0 and 128 becomes 255,
                // so ApplyMask gets a hard edge instead of the soft alpha left by resizing.
                for (int y = 0; y < mask.Height; y++)
                {
                    for (int x = 0; x < mask.Width; x++)
                    {
                        int offset = y * mask.Stride + x * 4;
                        byte alpha = maskPtr[offset + 3];
                        maskPtr[offset + 3] = alpha < 128 ? (byte)0 : (byte)255;
                    }
                }
            }

            // ApplyMask is given the underlay and the thresholded mask; the mask is no longer
            // needed after this and is disposed.
            Bitmap.ApplyMask(showcover_underlay, mask);


            mask.Dispose();

            lock (_timerLock)
            {
                // The indexer adds the entry or replaces an existing one for the same albumId.
                _showCoverCache[albumId] = showcover_underlay;
            }
            
            return showcover_underlay;
        }

        /// <summary>
        /// Builds the album or show card. Cover and side column (title with optional date, location
        /// for shows, artist, stars) sit at the top. Genres, credits, review and the quote bubble
        /// follow below the cover at full width. The sizing pass adds every section's height to a
        /// base of 265 before the canvas exists. images_ may be null, which gives a black canvas
        /// with text starting at the border.
        /// </summary>
        public static Bitmap GenAlbumImage(
            long albumId,
            SharingImages images_,
            string title,
            string artist,
            string date,
            string quote,
            string name,
            int? rating,
            IList<string> performers,
            IList<string> roles,
            IList<string> genres,
            string review,
            string reviewer,
            string location,
            bool is_show)
        {
            reviewer = null;
            // Explicit cast: null passes through, and a non-null object of another type throws
            // InvalidCastException.
            var images = (AlbumSharingImages)images_;
            
            // The stopwatches only feed the debug timing log at the end and have no effect on
            // layout.
            var watch_gen = new Stopwatch();
            var watch_compose = new Stopwatch();
            var watch_render = new Stopwatch();
            var watch_font_draw = new Stopwatch();
            var watch_font_analysis = new Stopwatch();
            var watch_scaleblur = new Stopwatch();
            var watch_file = new Stopwatch();

            watch_gen.Start();
            var engine = new Fonts.Engine();
            var fonts = new Fonts.NotoFontSource(engine);

            var totalwidth = _overallwidth - _bordersize * 2;

            var totalheight = 265; // Just to make sure we guarantee the biggest picture to fill it on the client side.

            var extraleftpad = 0;
            Bitmap quotebitmap = null;

            if (quote != null)
            {
                watch_file.Start();
                // The bubble is as wide as totalwidth. extraleftpad comes back from it and is
                // subtracted later when the bubble is centered.
                quotebitmap = GenSpeechBubble(quote, name, totalwidth, out extraleftpad);
                watch_file.Stop();

                totalheight += quotebitmap.Height;
                totalheight += _sectionpad;
            }

            var credit_performer_layout_results = new List<Fonts.ComplexTextLayoutResult>();
            var credit_role_layout_results = new List<Fonts.ComplexTextLayoutResult>();

            // Credits are laid out only when both lists are non-empty. LayoutCredits pairs them by
            // index and drops entries past the shorter list.
            if (performers != null && performers.Count > 0 && roles != null && roles.Count > 0)
            {
                watch_font_analysis.Start();
                totalheight += LayoutCredits(
                    performers,
                    roles,
                    fonts,
                    engine,
                    out credit_performer_layout_results,
                    out credit_role_layout_results
                    );
                watch_font_analysis.Stop();
            }

            var genre_lines = new List<List<Bitmap>>();

            if (genres != null && genres.Count > 0)
            {
                // LayoutGenres reads its first bubble unconditionally, so it must never get an
                // empty list; the Count check here guarantees that.
                totalheight += LayoutGenres(genres, out genre_lines);
            }

            Fonts.ComplexTextLayoutResult reviewlayoutresult = null;

            // The review is justified across the 452 content width, capped at _reviewMaxLines (8)
            // lines with ellipsis on clipping. Its height plus _sectionpad joins the total.
            if (review != null)
            {
                watch_font_analysis.Start();
                reviewlayoutresult = new Fonts.ComplexTextLayout(engine)
                {
                    Text = review,
                    DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _reviewFontSize)),
                    EatLeadingSpaces = true,
                    WidthAvailable = totalwidth,
                    HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Justify,
                    MaxLines = _reviewMaxLines,
                    EllipsifyIfClipped = true
                }.Layout();
                totalheight += reviewlayoutresult.HeightConsumed;
                totalheight += _sectionpad;
            }

            // Pass 1.5: Render pad around cover and do drop shadow
            watch_render.Start();
            var lefttextpad = _bordersize;
            int y;
            Bitmap composition;
            if (images != null)
            {
                watch_compose.Start();
                // The canvas height is fixed here, so every section must already be counted in
                // totalheight. Content drawn past it is clipped, as the quote comment further down
                // relies on.
                composition = images.GetTiled(totalheight);
                if (is_show)
                {
                    // The lock is held across both fetching and composing the cached cover, so
                    // ClearShowCoverCache cannot dispose it in between. Monitor locks are
                    // reentrant, so the nested lock inside GenShowCoverWithCutout succeeds on the
                    // same thread.
                    lock (_timerLock)
                    {
                        Bitmap showcover_underlay = GenShowCoverWithCutout(albumId, images.Cover);
                        composition.Compose(showcover_underlay, _bordersize, lefttextpad);
                    }
                }
                else
                {                    
                    composition.Compose(images.Cover, _bordersize, lefttextpad, 255, true);
                }
                watch_compose.Stop();
                // y becomes the cursor for the full-width sections, starting under the cover (30 +
                // 190 = 220 for a 190 cover). lefttextpad becomes the side column's x: 190 + 15 +
                // 30 = 235.
                y = lefttextpad + images.Cover.Height;
                lefttextpad = images.Cover.Width + _coverHorizPadding + _bordersize;
            }
            else
            {
                // Without images there is no cover. The full-width sections start at the border,
                // and lefttextpad stays 30 so side text uses the full width.
                composition = new Meltelio.Bitmap(_overallwidth, totalheight, 3);
                composition.FillRGB(0, 0, 0, 0, 0, -1, -1);
                y = _bordersize;
            }


            // whole composition of the image is there. Time to draw texts.
            var txtRenderer = new Fonts.MeltelioRenderer(composition);

            // Despite its name, this is the vertical cursor of the side column. It starts at the
            // 30-pixel border and grows by each drawn block's HeightConsumed.
            var r_textleftpad = _bordersize;

            string addtitle;
            if (!String.IsNullOrWhiteSpace(date))
            {
                // An album date gets a "Released " prefix, while a show date is shown bare.
                var datetext = is_show ? date : "Released " + date; // Release is reserved for album only.
                // Formatted markup: the date line at size 14, a newline, then the title in bold at
                // 21. The title goes through CalteviaEscape so brackets in it render as text
                // instead of being read as format tags.
                addtitle = $"[f:{_showDateLocationFontSize}-regular]{datetext}[/]\n[f:{_songFontSize}-bold]{CalteviaEscape(title)}[/]";
            }
            else
            {
                addtitle = $"[f:{_songFontSize}-bold]{CalteviaEscape(title)}[/]";
            }

            Base.Log.WriteDebug("[sharing] title text: {0}", addtitle);

            watch_font_analysis.Start();
            // The width is derived from lefttextpad, so it follows the column actually available:
            // 512 - (235 + 30) = 247 beside a 190 cover, or 512 - 60 = 452 with no images.
            var titlelayout = new Fonts.ComplexTextLayout(engine)
            {
                Text = addtitle,
                DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize)),
                IsFormatted = true,
                EatLeadingSpaces = true,
                WidthAvailable = _overallwidth - (lefttextpad + _bordersize),
                MaxLines = 4
            }.Layout();
            watch_font_analysis.Stop();
            watch_font_draw.Start();
            engine.Draw(titlelayout, txtRenderer, lefttextpad, r_textleftpad);
            watch_font_draw.Stop();
            r_textleftpad += titlelayout.HeightConsumed;

            // Location is drawn only for shows, directly under the title block, and moves the side
            // cursor down by its height.
            if (is_show && !String.IsNullOrWhiteSpace(location))
            {
                Base.Log.WriteDebug("[sharing] location text: {0}", location);
                var locationlayout = new Fonts.ComplexTextLayout(engine)
                {
                    Text = location,
                    DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _showDateLocationFontSize)),
                    IsFormatted = true,
                    EatLeadingSpaces = true,
                    WidthAvailable = _overallwidth - (lefttextpad + _bordersize),
                    MaxLines = 2
                }.Layout();

                engine.Draw(locationlayout, txtRenderer, lefttextpad, r_textleftpad);
                r_textleftpad += locationlayout.HeightConsumed;
            }

            watch_font_analysis.Stop();

            // Prints "by " in the default size-14 font followed by the escaped artist name at size
            // 18. The width here is the fixed _sidetextwidth (247), not derived from lefttextpad.
            var artistlayout = new Fonts.ComplexTextLayout(engine)
            {
                Text = $"by [f:{_albumArtistFontSize}-regular]{CalteviaEscape(artist)}[/]",
                DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize)),
                IsFormatted = true,
                EatLeadingSpaces = true,
                WidthAvailable = _sidetextwidth,
                MaxLines = 2
            }.Layout();
            watch_font_analysis.Stop();
            watch_font_draw.Start();
            engine.Draw(artistlayout, txtRenderer, lefttextpad, r_textleftpad);
            watch_font_draw.Stop();
            r_textleftpad += artistlayout.HeightConsumed;
            // Leaves _star_offset (6) pixels between the artist text and the star image.
            r_textleftpad += _star_offset;

            if (rating.HasValue)
            {
                watch_file.Start();
                // The file is chosen by the rating value, e.g. rating 4 loads stars_edit_4.png. It
                // is then scaled to half its width and height and placed at the side column's
                // cursor.
                var star_image = Bitmap.FromFile(AppEnvironment.PathForResource($"stars_edit_{rating.Value}.png"));
                watch_file.Stop();
                watch_scaleblur.Start();
                star_image.Scale(star_image.Width / 2, star_image.Height / 2);
                watch_scaleblur.Stop();
                watch_compose.Start();
                composition.Compose(star_image, lefttextpad, r_textleftpad);
                watch_compose.Stop();
            }

            // The full-width sections start _sectionpad (20) below the cover's bottom edge.
            y += _sectionpad;

            // Each genre line is centered on the card. Bubble widths 80 and 100 give a line width
            // of 80 + 10 + 100 + 10 - 10 = 190, so the first bubble starts at (512 - 190) / 2 =
            // 161.
            if (genre_lines != null && genre_lines.Count != 0)
            {
                foreach (var line in genre_lines)
                {
                    var ltotalwidth = 0;
                    foreach (var bitmap in line)
                    {
                        ltotalwidth += bitmap.Width;
                        ltotalwidth += _genrebubblepad;
                    }
                    ltotalwidth -= _genrebubblepad;

                    var xval = (_overallwidth - ltotalwidth) / 2;
                    foreach (var bitmap in line)
                    {
                        watch_compose.Start();
                        composition.Compose(bitmap, xval, y, 255, true);
                        watch_compose.Stop();
                        xval += bitmap.Width;
                        xval += _genrebubblepad;
                    }

                    // Each row advances by its tallest bubble plus 10, and one more
                    // _genrebubblepad follows the last row.
                    y += line.Max(x => x.Height);
                    y += _genrebubblepad;
                }
                y += _genrebubblepad;
            }

            // Each pair is drawn as two columns: the performer at x 30, right-aligned inside its
            // 216-pixel box so it ends at 246, and the role at (512 + 20) / 2 = 266 on a 512-wide
            // canvas. This leaves a 20-pixel gap between the columns.
            if (performers != null && performers.Count > 0)
            {
                for (var i = 0; i < credit_performer_layout_results.Count; i++)
                {
                    var p = credit_performer_layout_results[i];
                    var r = credit_role_layout_results[i];
                    watch_font_draw.Start();
                    engine.Draw(p, txtRenderer, _bordersize, y);
                    engine.Draw(r, txtRenderer, (composition.Width + 20) / 2, y);
                    watch_font_draw.Stop();
                    // A row takes the taller of the two layouts plus _creditypad, matching the row
                    // height LayoutCredits added during sizing.
                    y += Math.Max(p.HeightConsumed, r.HeightConsumed);
                    y += _creditypad;
                }
                // The 15 matches the trailing 15 that LayoutCredits added to the sized height.
                y += 15;
            }

            if (review != null)
            {
                watch_font_draw.Start();
                // The review was laid out 452 wide, so drawing it at the 30 border fills the
                // content width exactly.
                engine.Draw(reviewlayoutresult, txtRenderer, _bordersize, y);
                watch_font_draw.Stop();
                y += reviewlayoutresult.HeightConsumed;
                y += _sectionpad;
            }

            if (quotebitmap != null)
            {
                // draw the speech bit last so if it's too large to fit, it'll default to be clipped at the bottom.
                watch_compose.Start();
                // Centering, then shifting left by extraleftpad. A 452-wide bubble on a 512 canvas
                // with extraleftpad 28 lands at (512 - 452) / 2 - 28 = 2.
                composition.Compose(quotebitmap, (composition.Width - quotebitmap.Width) / 2 - extraleftpad, y);
                watch_compose.Stop();
            }

            watch_file.Start();
            composition.AddLogo();
            watch_file.Stop();

            watch_gen.Stop();
            watch_render.Stop();

            Base.Log.WriteDebug("[sharing] genalbumimage, total time: {0}, composetime: {1}, renderingtime: {2}, font draw time: {3}, font analysis/layout {4}, scaleblur: {5}, filetime: {6}",
                watch_gen.ElapsedMilliseconds,
                watch_compose.ElapsedMilliseconds,
                watch_render.ElapsedMilliseconds,
                watch_font_draw.ElapsedMilliseconds,
                watch_font_analysis.ElapsedMilliseconds,
                watch_scaleblur.ElapsedMilliseconds,
                watch_file.ElapsedMilliseconds
                );

            return composition;
        }

        /// <summary>
        /// Builds the artist card: the artist name, then rows of header/content pairs, genre
        /// bubbles, album cover rows with labels, tinted related-item tiles, and finally the quote
        /// bubble. The optional lists are used in parallel by index. The sizing pass totals
        /// imageheight from a base of 225 and drawing begins at y 195.
        /// </summary>
        public static Bitmap GenArtistImage(
            SharingImages sharingimages_,
            string artist,
            string quote,
            string name,
            IList<ArtistAlbumSharingImages> albumImages = null,
            IList<string> albumNames = null,
            IList<ArtistRelatedSharingImages> relatedImages = null,
            IList<string> relatedTexts = null,
            IList<string> relatedNames = null,
            IList<string> headers = null,
            IList<string> contents = null,
            IList<string> genres = null)
        {
            // need to account for the requirement of letter boxing and padding around the image.
            var images = (ArtistSharingImages)sharingimages_;

            var imageheight = 225;

            var engine = new Fonts.Engine();
            var fonts = new Fonts.NotoFontSource(engine);

            // Alignment is Left only when there are no album images, no related images and the
            // quote is null or empty; otherwise the name is centered.
            var artistlayoutresult = new Fonts.ComplexTextLayout(engine)
            {
                Text = artist,
                DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _artistFontSize)),
                EatLeadingSpaces = true,
                MaxLines = 3,
                HorizontalTextAlignment = (((albumImages == null || albumImages.Count == 0) && ((relatedImages == null || relatedImages.Count == 0) && String.IsNullOrEmpty(quote)))? Fonts.HorizontalTextAlignment.Left : Fonts.HorizontalTextAlignment.Middle),
                VerticalTextAlignment = Fonts.VerticalTextAlignment.Top,
                WidthAvailable = _overallwidth - _bordersize * 2,
            }.Layout();
            // The same GridFitUp value is added to yoffset when the name is drawn, keeping the
            // sized height and the drawn height equal.
            imageheight += (int)engine.GridFitUp(artistlayoutresult.HeightConsumed) + _sectionpad;

            var extraleftpad = 0;
            Bitmap quotebitmap = null;

            if (quote != null)
            {
                quotebitmap = GenSpeechBubble(quote, name, _overallwidth - _bordersize * 2, out extraleftpad);
                imageheight += quotebitmap.Height;
                imageheight += _sectionpad;
            }

            var allgroupedImages = new List<List<ArtistAlbumSharingImages>>();
            var allGroupedAlbumTextLayouts = new List<List<Fonts.ComplexTextLayoutResult>>();

            // Albums are grouped into rows from the remaining count: 7 or more take 4, 6 or 5 take
            // 3, fewer take all. So 7 gives rows of 4 and 3, 6 gives 3 and 3, 5 gives 3 and 2, and
            // 9 gives 4, 3 and 2.
            if (albumImages != null && albumImages.Count > 0 && albumNames != null && albumNames.Count > 0)
            {
                var count = Math.Min(albumImages.Count, albumNames.Count);
                var currentIndex = 0;

                while (count > 0)
                {
                    int numToGet;
                    if (count >= 7)
                    {
                        numToGet = 4;
                    }
                    else if (count == 6 || count == 5)
                    {
                        numToGet = 3;
                    }
                    else
                    {
                        numToGet = count;
                    }
                    count -= numToGet;

                    var thisrow = albumImages.Skip(currentIndex).Take(numToGet).ToList();

                    // Label width is the row's cell width minus 20. With 4 per row: 452 / 4 - 20 =
                    // 113 - 20 = 93.
                    var width = (_overallwidth - _bordersize * 2) / thisrow.Count - 20; // 20 is 10 pad each side
                    var aLineLayoutResults = new List<Fonts.ComplexTextLayoutResult>();
                    var format = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize));

                    foreach (var albumName in albumNames.Skip(currentIndex).Take(numToGet))
                    {
                        var albumlayoutresult = new Fonts.ComplexTextLayout(engine)
                        {
                            Text = albumName,
                            DefaultFormat = format,
                            EatLeadingSpaces = true,
                            WidthAvailable = width,
                            HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Middle,
                            MaxLines = 3
                        }.Layout();
                        aLineLayoutResults.Add(albumlayoutresult);
                    }

                    allgroupedImages.Add(thisrow);
                    allGroupedAlbumTextLayouts.Add(aLineLayoutResults);
                    // Row height is the tallest cover plus the tallest label plus 10, with 10 more
                    // after all rows.
                    imageheight += thisrow.Max(x => x.Cover.Height) + aLineLayoutResults.Max(x => x.HeightConsumed) + 10; // fixed spacing between rows
                    currentIndex += numToGet;
                }
                imageheight += 10;
            }

            var allgroupedImages2 = new List<List<Bitmap>>();
            byte cover_tint_start_r = 0, cover_tint_start_g = 0, cover_tint_start_b = 0;
            if (relatedImages != null && relatedImages.Count > 0 && relatedTexts != null && relatedTexts.Count > 0 && relatedNames != null && relatedNames.Count > 0)
            {
                // Only indexes present in all three lists are used, so the shortest list sets the
                // tile count.
                var count = Math.Min(Math.Min(relatedImages.Count, relatedTexts.Count), relatedNames.Count);
                var currentIndex = 0;
                while (count > 0)
                {
                    // Rows from the remaining count: 5 or more take 3, 4 takes 2, fewer take all.
                    // So 7 gives 3, 2 and 2; 5 gives 3 and 2.
                    int numToGet;
                    if (count >= 5)
                    {
                        numToGet = 3;
                    }
                    else if (count == 4)
                    {
                        numToGet = 2;
                    }
                    else
                    {
                        numToGet = count;
                    }
                    count -= numToGet;

                    // Every tile's text area takes its size from the first related cover, whatever
                    // the size of the cover being tiled.
                    var height = relatedImages[0].Cover.Height;
                    var width = relatedImages[0].Cover.Width;
                    var format = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _nameFontSize));
                    var format2 = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _quoteFontSize));

                    var same_album_images = new List<Bitmap>();
                    for (var i = 0; i < numToGet; ++i)
                    {
                        var image = relatedImages[currentIndex + i];
                        var relatedName = relatedNames[currentIndex + i];
                        var text = relatedTexts[currentIndex + i];

                        // Text is drawn onto this DeepClone result through tileRenderer, and the
                        // finished tile is kept for the drawing pass.
                        var tileToUse = image.Cover.DeepClone();

                        // The hue spreads across the whole list by overall index. With 5 related
                        // images the step is 360 / 6 = 60, giving hues 0, 60, 120, 180 and 240 at
                        // saturation 0.25 and value 0.50.
                        Meltelio.Utils.FromHSV((i + currentIndex) * 360.0 / (relatedImages.Count + 1), 0.25, 0.50, out cover_tint_start_r, out cover_tint_start_g, out cover_tint_start_b);


                        // The tint just computed is passed between the fixed 0,0,0 and 255,255,255
                        // triples of the gradient map.
                        tileToUse.GradientMap(0,0,0, cover_tint_start_r, cover_tint_start_g, cover_tint_start_b, 255, 255, 255, 255, 0, 0, -1, -1);

                        var tileRenderer = new Fonts.MeltelioRenderer(tileToUse);

                        var textlayoutresult = new Fonts.ComplexTextLayout(engine)
                        {
                            Text = text,
                            DefaultFormat = format,
                            EatLeadingSpaces = true,
                            WidthAvailable = width,
                            HeightAvailable = height,
                            HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Middle,
                            MaxLines = 2
                        }.Layout();


                        // The name layout gets only the height left after the small text above it.
                        var namelayoutresult = new Fonts.ComplexTextLayout(engine)
                        {
                            Text = relatedName,
                            DefaultFormat = format2,
                            EatLeadingSpaces = true,
                            WidthAvailable = width,
                            HeightAvailable = height - textlayoutresult.HeightConsumed,
                            HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Middle,
                            MaxLines = 2
                        }.Layout();

                        // The two blocks are centered together vertically. For a 150 tile with 30
                        // of text and 40 of name: (150 - 40 - 30) / 2 = 40, so the text is drawn
                        // at 40 and the name at 70.
                        var ytextpad = (height - namelayoutresult.HeightConsumed - textlayoutresult.HeightConsumed) / 2;
                        engine.Draw(textlayoutresult, tileRenderer, 0, ytextpad);
                        engine.Draw(namelayoutresult, tileRenderer, 0, ytextpad + textlayoutresult.HeightConsumed);

                        same_album_images.Add(tileToUse);
                    }

                    allgroupedImages2.Add(same_album_images);
                    // Each tile row adds the first cover's height plus 5, and 15 more follow after
                    // all rows.
                    imageheight += height;
                    imageheight += 5;

                    currentIndex += numToGet;
                }
                imageheight += 15;
            }

            var headerList = new List<List<Fonts.ComplexTextLayoutResult>>();
            if (headers != null)
            {
                var header_maxheader_line = 10;
                var headerfontsize = 14;
                var header_maxContent_line = 10;
                var numheaders = headers.Count;
                var maxcols = 0;
                var skip = 0;

                // Headers use the same grouping as the related tiles: 5 or more take 3, 4 takes 2,
                // fewer take all.
                while (numheaders > 0)
                {
                    int numToGet;
                    if (numheaders >= 5)
                    {
                        numToGet = 3;
                    }
                    else if (numheaders == 4)
                    {
                        numToGet = 2;
                    }
                    else
                    {
                        numToGet = numheaders;
                    }

                    numheaders -= numToGet;
                    // maxcols only grows, and the first row is the widest, so later rows keep the
                    // first row's column width. With 5 headers the rows are 3 and 2, both using
                    // (452 + 10) / 3 = 154 per column and 144 for text.
                    maxcols = Math.Max(maxcols, numToGet);

                    var maxWidth = (_overallwidth - _bordersize * 2 + 10) / maxcols;
                    var headerLines = new List<Fonts.ComplexTextLayoutResult>();

                    headerList.Add(headerLines);

                    var headerfont = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", headerfontsize));

                    for (int i = skip; i < skip + numToGet; i++)
                    {
                        // The header is set at size header_maxheader_line, and the content follows
                        // on the next line in the default size-14 font. contents[i] is paired with
                        // headers[i], so contents must have at least as many entries as headers.
                        var headerformatstring = $"[f:{header_maxheader_line}-regular]{CalteviaEscape(headers[i])}[/]\n{CalteviaEscape(contents[i])}";
                        var layoutresult = new Fonts.ComplexTextLayout(engine)
                        {
                            Text = headerformatstring,
                            DefaultFormat = headerfont,
                            IsFormatted = true,
                            EatLeadingSpaces = true,
                            WidthAvailable = (maxWidth - 10),
                            MaxLines = header_maxContent_line
                        }.Layout();
                        headerLines.Add(layoutresult);
                    }

                    skip += numToGet;
                }

                if (headers.Count > 0)
                {
                    // Each header row adds its tallest layout plus 10, and 10 more follow, only
                    // when there is at least one header.
                    imageheight += headerList.Sum(l => l.Max(x => x.HeightConsumed) + 10);
                    imageheight += 10;
                }
            }

            var genre_lines = new List<List<Bitmap>>();

            if (genres != null && genres.Count > 0)
            {
                imageheight += LayoutGenres(genres, out genre_lines);
            }

            Bitmap composition;

            if (images != null)
            {
                composition = images.GetTiled(imageheight);
            }
            else
            {
                // Without images the canvas is a plain 512-wide bitmap filled with FillRGB(0,0,0).
                composition = new Bitmap(_overallwidth, imageheight, 3);
                composition.FillRGB(0, 0, 0, 0, 0, -1, -1);
            }

            var yoffset = 195;
            var lefttextpad = _bordersize;

            var r = new Fonts.MeltelioRenderer(composition);

            engine.Draw(artistlayoutresult, r, _bordersize, yoffset);
            yoffset += (int)engine.GridFitUp(artistlayoutresult.HeightConsumed);
            yoffset += _sectionpad;

            if (headerList.Count > 0)
            {
                foreach (var list in headerList)
                {
                    // Columns advance by the layout's WidthAvailable plus 10, which is 144 + 10 =
                    // 154 and equal to maxWidth.
                    var xvalparts = lefttextpad;
                    foreach (var part in list)
                    {
                        engine.Draw(part, r, xvalparts, yoffset);
                        xvalparts += part.WidthAvailable;
                        xvalparts += 10;
                    }
                    yoffset += list.Max(x => x.HeightConsumed);
                    yoffset += 10;
                }
                yoffset += _sectionpad;
            }

            if (genre_lines.Count > 0)
            {
                foreach (var line in genre_lines)
                {

                    var ltotalwidth = 0;
                    foreach (var bitmap in line)
                    {
                        ltotalwidth += bitmap.Width;
                        ltotalwidth += _genrebubblepad;
                    }
                    ltotalwidth -= _genrebubblepad;

                    var xval = (_overallwidth - ltotalwidth) / 2;

                    foreach (var bitmap in line)
                    {
                        composition.Compose(bitmap, xval, yoffset, 255, true);
                        xval += bitmap.Width;
                        xval += _genrebubblepad;
                    }

                    yoffset += line.Max(x => x.Height);
                    yoffset += _genrebubblepad;
                }

                yoffset += 10;
            }

            if (allgroupedImages.Count > 0)
            {
                for (var j = 0; j < Math.Min(allgroupedImages.Count, allGroupedAlbumTextLayouts.Count); j++)
                {
                    var images2 = allgroupedImages[j];
                    var layouts = allGroupedAlbumTextLayouts[j];
                    var lefttextpad2 = (_overallwidth - _bordersize * 2) / images2.Count;

                    var xpadloc = _bordersize;
                    for (var i = 0; i < images2.Count; ++i)
                    {
                        var image = images2[i];
                        var layout = layouts[i];

                        // Each cover is centered in its cell of 452 / n. Its label is drawn 10 in
                        // (_creditxpad / 2) and is 20 narrower than the cell, leaving 10 on each
                        // side.
                        composition.Compose(image.Cover, xpadloc + (lefttextpad2 - image.Cover.Width) / 2, yoffset, 255, true);
                        engine.Draw(layout, r, xpadloc + _creditxpad / 2, yoffset + image.Cover.Height);
                        xpadloc += lefttextpad2;
                    }
                    // The drawing advance uses the first cover's height, whereas sizing used the
                    // tallest cover in the row.
                    yoffset += images2[0].Cover.Height;
                    yoffset += layouts.Max(x => x.HeightConsumed);
                    yoffset += 10;
                }

                yoffset += 10;
            }

            if (allgroupedImages2.Count > 0)
            {
                foreach (var images2 in allgroupedImages2)
                {
                    var xpad = (_overallwidth - _bordersize * 2) / images2.Count;
                    var thisPad = _bordersize;
                    foreach (var image in images2)
                    {
                        // Tiles are centered in cells of 452 / n. They are clones made for this
                        // card and are disposed right after being composed.
                        composition.Compose(image, thisPad + (xpad-image.Width) / 2, yoffset, 255, true);
                        thisPad += xpad;
                        image.Dispose();
                    }
                    yoffset += images2.Max(x => x.Height);
                    yoffset += 5;
                }
                yoffset += 15;
            }

            if (quotebitmap != null)
            {
                // draw the speech bit last so if it's too large to fit, it'll default to be clipped at the bottom.
                composition.Compose(quotebitmap, (composition.Width - quotebitmap.Width) / 2 - extraleftpad, yoffset);
            }

            composition.AddLogo();

            return composition;
        }

        /// <summary>
        /// Rescales the computed waveform so its largest value maps to maxBarHeight, using integer
        /// division. With max 20 and height 18, a value of 5 becomes 5 * 18 / 20 = 4. A null input,
        /// an empty result or an all-zero result gives an empty list or zeros.
        /// </summary>
        public static IList<int> NormalizeWaveform(byte[] waveform, int waveformwidth, int maxBarHeight)
        {
            if (waveform == null)
            {
                return new List<int>();
            }

            var trackwave = Util.ComputeWaveform(waveform.Length * 2, waveformwidth, waveform);
            var maxval = trackwave.Count > 0 ? trackwave.Max() : 0;

            return trackwave.Select(h => maxval > 0 ? h * maxBarHeight / maxval : 0).ToList();
        }

        /// <summary>
        /// Builds the track card: cover and side text, an optional waveform strip with slider
        /// overlays, credits, centered lyrics between quote marks, and the quote bubble. Sizing
        /// starts at 265 plus 38 for the artist line. The side text shares a seven-line budget
        /// tracked in ycursor.
        /// </summary>
        public static Bitmap GenTrackImage(
            long albumId,
            SharingImages images_,
            string title,
            string artist,
            string album,
            string quote,
            string name,
            string date,
            string location,
            byte[] waveform,
            IList<string> performers,
            IList<string> roles,
            IList<string> lyrics,
            bool is_show)
        {
            var images = (AlbumSharingImages)images_;
            var engine = new Fonts.Engine();
            var fonts = new Fonts.NotoFontSource(engine);

            // The waveform is rendered so the peak height is exactly the waveform max height, with some padding
            int waveformpaddingtop = 2;
            int waveformpaddingbottom = 2;

            var totalheight = 265; // Just to make sure we guarantee the biggest picture to fill it on the client side.

            // Adds _albumArtistFontSize + 20 = 38 to the base height as a fixed allowance for the
            // artist text.
            totalheight += _albumArtistFontSize + 20; // height of artist text, fonts etc

            var extraleftpad = 0;
            Bitmap quotebitmap = null;

            if (quote != null)
            {
                quotebitmap = GenSpeechBubble(quote, name, _overallwidth - _bordersize * 2, out extraleftpad);
                totalheight += quotebitmap.Height;
                totalheight += _sectionpad;
            }

            var credit_performer_layout_results = new List<Fonts.ComplexTextLayoutResult>();
            var credit_role_layout_results = new List<Fonts.ComplexTextLayoutResult>();

            if (performers != null && performers.Count > 0 && roles != null && roles.Count > 0)
            {
                totalheight += LayoutCredits(
                    performers,
                    roles,
                    fonts,
                    engine,
                    out credit_performer_layout_results,
                    out credit_role_layout_results
                    );
            }

            // lyrics >> 

            var lyric_layout_results = new List<Fonts.ComplexTextLayoutResult>();
            var lyric_line_widths = new List<int>();

            if (lyrics != null && lyrics.Count > 0)
            {
                // Each lyric entry is laid out separately, centered, in 18-point text of up to 15
                // lines. Its height plus 5 per entry, and 15 after all entries, join the total.
                foreach (var line in lyrics)
                {
                    var w = _overallwidth - _bordersize * 2;
                    var layoutresult = new Fonts.ComplexTextLayout(engine)
                    {
                        Text = line,
                        DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", 18)),
                        EatLeadingSpaces = true,
                        WidthAvailable = w,
                        HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Middle,
                        MaxLines = 15
                    };
                    
                    Fonts.ComplexTextLayoutResult result;
                    // The width narrows by 10 each pass until the shortest line is more than half
                    // the widest, which evens out ragged wraps. It tries 452, 442, 432 and so on.
                    while (true)
                    {
                        result = layoutresult.Layout();

                        // if the min width of a line is half of the max width of all lines, proceed
                        if (result.Lines.Min(x => x.Width64ths) > 0.5 * result.Lines.Max(x => x.Width64ths))
                        {
                            break;
                        }

                        // otherwise, try again using a thiner gap...do at least once...
                        if(layoutresult.WidthAvailable <= 110)
                        {
                            layoutresult.WidthAvailable = w;
                            result = layoutresult.Layout();
                            break;
                        }
                        layoutresult.WidthAvailable -= 10;
                    }

                    lyric_layout_results.Add(result);
                    lyric_line_widths.Add(result.WidthConsumed);
                    totalheight += result.HeightConsumed + 5;
                }
                totalheight += 15;
            }

            var lefttextpad = _bordersize;
            int composition_buffer_y;
            Bitmap composition_buffer;
            if (images != null)
            {
                composition_buffer = images.GetTiled(totalheight);

                if (is_show)
                {
                    lock (_timerLock)
                    {
                        // Lock held across fetch and compose so the cache clear cannot dispose the
                        // cover in between; reentrancy lets the nested lock succeed.
                        Bitmap showcover_underlay = GenShowCoverWithCutout(albumId, images.Cover);
                        composition_buffer.Compose(
                            showcover_underlay,
                            _bordersize,
                            lefttextpad);
                    }
                }
                else
                {
                    composition_buffer.Compose(images.Cover, _bordersize, lefttextpad, 255, true);
                }

                // composition_buffer_y becomes the full-width cursor under the cover, and
                // lefttextpad becomes the side column's x, as on the album card.
                composition_buffer_y = lefttextpad + images.Cover.Height;
                lefttextpad = images.Cover.Width + _coverHorizPadding + _bordersize;
            }
            else
            {
                composition_buffer = new Bitmap(_overallwidth, totalheight, 3);
                composition_buffer.FillRGB(0, 0, 0, 0, 0, -1, -1);
                composition_buffer_y = _bordersize;
            }


            // Every full-width section starts 20 below the cover, or 20 below the border when
            // there is no image.
            composition_buffer_y += 20;

            var r = new Fonts.MeltelioRenderer(composition_buffer);
            var r_textleftpad = _bordersize;
            // Line budget for the side text. The title subtracts its line count, and later blocks
            // cap MaxLines from what is left.
            var ycursor = 7;

            if (!String.IsNullOrEmpty(title))
            {
                var titlelayout = new Fonts.ComplexTextLayout(engine)
                {
                    Text = title,
                    DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("bold", _songFontSize)),
                    EatLeadingSpaces = true,
                    WidthAvailable = _sidetextwidth,
                    MaxLines = is_show ? 3 : 5
                }.Layout();
                // With a 2-line title, ycursor falls from 7 to 5, so the artist block may use up
                // to 4 lines.
                ycursor -= titlelayout.Lines.Count();
                engine.Draw(titlelayout, r, lefttextpad, r_textleftpad);
                r_textleftpad += titlelayout.HeightConsumed;
            }

            if (!is_show)
            {
                if (!String.IsNullOrEmpty(artist))
                {
                    var artistlayout = new Fonts.ComplexTextLayout(engine)
                    {
                        Text = $"by [f:{_albumArtistFontSize}-regular]{CalteviaEscape(artist)}[/]",
                        DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize)),
                        IsFormatted = true,
                        EatLeadingSpaces = true,
                        WidthAvailable = _sidetextwidth,
                        MaxLines = ycursor - 1
                    }.Layout();

                    ycursor -= artistlayout.Lines.Count();
                    engine.Draw(artistlayout, r, lefttextpad, r_textleftpad);
                    r_textleftpad += artistlayout.HeightConsumed;
                }

                if (!String.IsNullOrEmpty(album))
                {
                    var albumlayout = new Fonts.ComplexTextLayout(engine)
                    {
                        Text = $"on [f:{_albumArtistFontSize}-regular]{CalteviaEscape(album)}[/]",
                        DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize)),
                        IsFormatted = true,
                        EatLeadingSpaces = true,
                        WidthAvailable = _sidetextwidth,
                        MaxLines = ycursor
                    }.Layout();
                    engine.Draw(albumlayout, r, lefttextpad, r_textleftpad);
                    r_textleftpad += albumlayout.HeightConsumed;
                }
            }
            else
            {
                // For shows, artist and album are joined as "artist - album", skipping whichever
                // is null or empty, and capped at ycursor - 2 lines.
                var albumorplaylist = album;
                if (!String.IsNullOrEmpty(artist) || !String.IsNullOrEmpty(albumorplaylist))
                {
                    var p = new List<string>() { artist, albumorplaylist };
                    p = p.Where(x => !String.IsNullOrEmpty(x)).ToList();
                    var resultstr = String.Join(" - ", p);

                    var artistlayout = new Fonts.ComplexTextLayout(engine)
                    {
                        Text = $"[f:{_albumArtistFontSize}-regular]{CalteviaEscape(resultstr)}[/]",
                        DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize)),
                        IsFormatted = true,
                        EatLeadingSpaces = true,
                        WidthAvailable = _sidetextwidth,
                        MaxLines = ycursor - 2
                    }.Layout();

                    engine.Draw(artistlayout, r, lefttextpad, r_textleftpad);
                    r_textleftpad += artistlayout.HeightConsumed;
                }

                // The date and location are joined the same way. Unlike the show title block
                // above, this line gets no size tag, so it renders in the default size-14 font.
                if (!String.IsNullOrEmpty(date) || !String.IsNullOrEmpty(location))
                {
                    var p = new List<string>() { date, location };
                    p = p.Where(x => !String.IsNullOrEmpty(x)).ToList();
                    var resultstr = String.Join(" - ", p);

                    var textlayout = new Fonts.ComplexTextLayout(engine)
                    {
                        Text = CalteviaEscape(resultstr),
                        DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _byFontSize)),
                        IsFormatted = true,
                        EatLeadingSpaces = true,
                        WidthAvailable = _sidetextwidth,
                        MaxLines = ycursor
                    }.Layout();

                    engine.Draw(textlayout, r, lefttextpad, r_textleftpad);
                    r_textleftpad += textlayout.HeightConsumed;
                }
            }

            if (waveform != null)
            {
                // Center line of the waveform: 10 plus the top padding below the cursor.
                var trackwaveloc = composition_buffer_y + 10 + waveformpaddingtop;
                var deltapad = 0;

                var waveformwidth = _overallwidth - _bordersize * 2;
                var trackwave = NormalizeWaveform(waveform, waveformwidth, _albumArtistFontSize);
                foreach (var trackrowheight in trackwave)
                {
                    // Each value becomes a 1-pixel-wide bar centered on trackwaveloc and 2 taller
                    // than its value. A value of 18 gives height 20 starting at trackwaveloc - 10.
                    composition_buffer.Overlay(
                        73,
                        150,
                        227,
                        255,
                        _bordersize + deltapad,
                        trackwaveloc - (trackrowheight + waveformpaddingbottom) / 2,
                        1,
                        trackrowheight + waveformpaddingbottom);

                    // Bars are 2 pixels apart, with 1 pixel drawn and 1 skipped.
                    deltapad += 2;
                }

                // Add the waveform slider middle(s)
                using (var sliderImage = Bitmap.FromFile(AppEnvironment.PathForResource("matter_waveform_slider_middle.png")))
                using (var sliderImageGlow = Bitmap.FromFile(AppEnvironment.PathForResource("matter_waveform_slider_middle_glow.png")))
                {
                    // Both slider images are stretched to the 452 waveform width, keep their own
                    // heights, and are centered on the waveform line. Compose gets 178 as its
                    // alpha argument here, against 255 elsewhere.
                    sliderImage.Scale(waveformwidth, sliderImage.Height);
                    sliderImageGlow.Scale(waveformwidth, sliderImageGlow.Height);
                    composition_buffer.Compose(
                        sliderImage,
                        _bordersize,
                        trackwaveloc - sliderImage.Height / 2,
                        178);
                    composition_buffer.Compose(
                        sliderImageGlow,
                        _bordersize,
                        trackwaveloc - sliderImageGlow.Height / 2,
                        178);
                }


                // Moves the cursor 40 in total past the waveform strip.
                composition_buffer_y += 20;
                composition_buffer_y += 20; // waveform pad
            }

            if (performers != null && performers.Count > 0 && roles != null && roles.Count > 0)
            {
                for (var i = 0; i < credit_performer_layout_results.Count; i++)
                {
                    var p = credit_performer_layout_results[i];
                    var r1 = credit_role_layout_results[i];
                    // Credit columns are placed as on the album card: the performer at x 30,
                    // right-aligned in 216, and the role at (width + 20) / 2.
                    engine.Draw(p, r, _bordersize, composition_buffer_y);
                    engine.Draw(r1, r, (composition_buffer.Width + 20) / 2, composition_buffer_y);
                    composition_buffer_y += Math.Max(p.HeightConsumed, r1.HeightConsumed);
                    composition_buffer_y += 5; // padding
                }
                composition_buffer_y += 15;
            }

            if (lyrics != null && lyrics.Count > 0)
            {
                var lquote = Bitmap.FromFile(AppEnvironment.PathForResource("lquote.png"));
                var rquote = Bitmap.FromFile(AppEnvironment.PathForResource("rquote.png"));
                // The opening quote sits 3 pixels plus its own width left of where the first lyric
                // entry's text starts. A first entry 300 wide starts at (512 - 300) / 2 = 106.
                var firstLineStart = (_overallwidth - lyric_layout_results[0].WidthConsumed) / 2;
                composition_buffer.Compose(lquote, firstLineStart - (lquote.Width + 3), composition_buffer_y);

                for (var i = 0; i < lyric_layout_results.Count; i++)
                {
                    var l = lyric_layout_results[i];
                    // The x value centers the possibly narrowed layout box. A WidthAvailable of
                    // 402 is drawn at (512 - 402) / 2 = 55.
                    engine.Draw(l, r, (_overallwidth - l.WidthAvailable) / 2, composition_buffer_y);

                    // draw the ending quote using the last line chars last line>width + leftpad)
                    if(i == lyric_layout_results.Count - 1)
                    {
                        var lastline = l.Lines.Last();
                        // Offsets are in 64ths of a pixel. A last line with XOffset64ths 640 and
                        // Width64ths 12800 ends at 13440 / 64 = 210, so with the box at 55 the
                        // closing quote lands at 55 + 210 + 3 = 268.
                        var xstart = (_overallwidth - l.WidthAvailable)/2 + Math.Round(((float)(lastline.XOffset64ths + lastline.Width64ths)/64)) + 3;
                        // HeightConsumed minus the last line's height is the top of that last
                        // line, so the closing quote aligns with it, plus 2.
                        var yoff = l.HeightConsumed - lastline.Height;
                        composition_buffer.Compose(rquote, (int)xstart, composition_buffer_y + yoff + 2);
                    }

                    composition_buffer_y += l.HeightConsumed;
                    composition_buffer_y += 5; // line gap
                }
                composition_buffer_y += 15;
            }

            if (quotebitmap != null)
            {
                // draw the speech bit last so if it's too large to fit, it'll default to be clipped at the bottom.
                composition_buffer.Compose(quotebitmap, (composition_buffer.Width - quotebitmap.Width) / 2 - extraleftpad, composition_buffer_y);
            }

            composition_buffer.AddLogo();

            return composition_buffer;
        }

        /// <summary>
        /// Builds a nine-piece bubble exactly maxwidth wide, from corner, edge and middle images
        /// stretched around the quote and the name beneath it. extraleftpad reports how far the
        /// text is inset past the left corner so callers can shift the centered bubble.
        /// </summary>
        internal static Bitmap GenSpeechBubble(string quote, string name, int maxwidth, out int extraleftpad)
        {
            var bubbletl = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_topleft.png"));
            var bubbletm = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_top.png"));
            var bubbletr = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_topright.png"));
            var bubbleright = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_right.png"));
            var bubblebr = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_bottomright.png"));
            var bubblebm = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_bottom.png"));
            var bubblebl = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_bottomleft.png"));
            var bubbleleft = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_left.png"));
            var bubbleswmiddle = Bitmap.FromFile(AppEnvironment.PathForResource("bubble_middle.png"));

            // extraleftpad is the top-left piece's width minus 2. A 30-wide corner gives 28,
            // leaving a text width of 452 - (20 + 28) = 404.
            extraleftpad = bubbletl.Width - 2;

            var width = maxwidth - (20 + extraleftpad);

            var engine = new Fonts.Engine();
            var fonts = new Fonts.NotoFontSource(engine);

            var qquotelayoutresult = new Fonts.ComplexTextLayout(engine)
            {
                Text = quote,
                DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _quoteFontSize), _quoteColor),
                EatLeadingSpaces = true,
                WidthAvailable = width,
                HeightAvailable = int.MaxValue,
                HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Justify,
                MaxLines = 15
            }.Layout();
            // Heights are grid-fitted before they size the bubble, so the bitmap matches the space
            // the text will be drawn into.
            var svheight = (int)engine.GridFitUp(qquotelayoutresult.HeightConsumed);

            var qnamelayoutresult = new Fonts.ComplexTextLayout(engine)
            {
                Text = name,
                DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _nameFontSize), _nameColor),
                EatLeadingSpaces = true,
                WidthAvailable = width,
                HeightAvailable = int.MaxValue,
                MaxLines = 1
            }.Layout();
            var namevheight = (int)engine.GridFitUp(qnamelayoutresult.HeightConsumed);

            // Width is width + 20 + extraleftpad, which equals maxwidth. Height is quote height +
            // 20 + name height + 5, giving 10 above, 5 between and 10 below the text.
            var bubble = new Bitmap(width + 20 + extraleftpad, svheight + 20 + namevheight + 5, 4);
            bubble.FillRGBA(0, 0, 0, 0, 0, 0, -1, -1);

            // Each edge is stretched to the span between its corners, and the middle to the space
            // inside the top and side corners, before anything is composed.
            bubbletm.Scale((bubble.Width - (bubbletl.Width + bubbletr.Width)), bubbletm.Height);
            bubbleright.Scale(bubbleright.Width, (bubble.Height - (bubbletr.Height + bubblebr.Height)));
            bubblebm.Scale((bubble.Width - (bubblebl.Width + bubblebr.Width)), bubblebm.Height);
            bubbleleft.Scale(bubbleleft.Width, (bubble.Height - (bubbletl.Height + bubblebl.Height)));
            bubbleswmiddle.Scale((bubble.Width - (bubbletl.Width + bubbletr.Width)), (bubble.Height - (bubbletr.Height + bubblebr.Height)));

            // Corners and edges are placed from the sizes of their neighbors, and the middle is
            // composed last.
            bubble.Compose(bubbletl, 0, 0, 255, true);
            bubble.Compose(bubbletm, bubbletl.Width, 0, 255, true);
            bubble.Compose(bubbletr, bubbletl.Width + bubbletm.Width, 0, 255, true);
            bubble.Compose(bubbleright, (bubble.Width - bubbleright.Width), bubbletr.Height, 255, true);
            bubble.Compose(bubblebr, bubbletl.Width + bubbletm.Width, bubbletr.Height + bubbleright.Height, 255, true);
            bubble.Compose(bubblebm, bubblebr.Width, bubble.Height - bubblebm.Height, 255, true);
            bubble.Compose(bubblebl, 0, bubbletl.Height + bubbleleft.Height, 255, true);
            bubble.Compose(bubbleleft, 0, bubbletl.Height, 255, true);
            bubble.Compose(bubbleswmiddle, bubbletl.Width, bubbletl.Height, 255, true);

            var renderer = new Fonts.MeltelioRenderer(bubble);

            // The quote starts at (10 + extraleftpad, 10), and the name starts 5 below the quote's
            // grid-fitted height.
            engine.Draw(qquotelayoutresult, renderer, 10 + extraleftpad, 10);
            engine.Draw(qnamelayoutresult, renderer, 10 + extraleftpad, svheight + 10 + 5);

            return bubble;
        }

        /// <summary>
        /// Builds a bubble for one genre: the name uppercased at size 11, sized to the text plus 12
        /// across and 6 down. Pieces are composed, then a fixed fill is applied and the text is
        /// drawn centered.
        /// </summary>
        internal static Bitmap GenGenreBubble(string name, int maxwidth)
        {
            var engine = new Fonts.Engine();
            var fonts = new Fonts.NotoFontSource(engine);

            var qquotelayoutresult = new Fonts.ComplexTextLayout(engine)
            {
                Text = name.ToUpper(),
                DefaultFormat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _reviewerFontSize - 1)),
                EatLeadingSpaces = true,
                WidthAvailable = maxwidth - _reviewerFontSize,
                HeightAvailable = 1000
            }.Layout();

            // The bubble size comes from the text's consumed size, so short genres get narrow
            // bubbles. Text of 60x14 gives a 72x20 bitmap.
            var bubble = new Bitmap(qquotelayoutresult.WidthConsumed + _reviewerFontSize, qquotelayoutresult.HeightConsumed + 6, 4);
            bubble.FillRGBA(0, 0, 0, 0, 0, 0, -1, -1);

            var bubbletl = Bitmap.FromFile(AppEnvironment.PathForResource("matter-button-topleft.png"));
            var bubbletm = Bitmap.FromFile(AppEnvironment.PathForResource("solid.png"));
            var bubbletr = Bitmap.FromFile(AppEnvironment.PathForResource("matter-button-topright.png"));
            var bubbleright = Bitmap.FromFile(AppEnvironment.PathForResource("solid.png"));
            var bubblebr = Bitmap.FromFile(AppEnvironment.PathForResource("matter-button-bottomright.png"));
            var bubblebm = Bitmap.FromFile(AppEnvironment.PathForResource("solid.png"));
            var bubblebl = Bitmap.FromFile(AppEnvironment.PathForResource("matter-button-bottomleft.png"));
            var bubbleleft = Bitmap.FromFile(AppEnvironment.PathForResource("solid.png"));
            var bubbleswmiddle = Bitmap.FromFile(AppEnvironment.PathForResource("solid.png"));
            // Edge thickness is taken from the corner pieces, so the stretched edges line up with
            // the corners they join.
            bubbletm.Scale((bubble.Width - (bubbletl.Width + bubbletr.Width)), bubbletl.Height);
            bubbleright.Scale(bubbletr.Width, (bubble.Height - (bubbletr.Height + bubblebr.Height)));
            bubblebm.Scale((bubble.Width - (bubblebl.Width + bubblebr.Width)), bubblebl.Height);
            bubbleleft.Scale(bubbletl.Width, (bubble.Height - (bubbletl.Height + bubblebl.Height)));
            bubbleswmiddle.Scale((bubble.Width - (bubbletl.Width + bubbletr.Width)), (bubble.Height - (bubbletr.Height + bubblebr.Height)));

            bubble.Compose(bubbletl, 0, 0);
            bubble.Compose(bubbletm, bubbletl.Width, 0);
            bubble.Compose(bubbletr, bubbletl.Width + bubbletm.Width, 0);
            bubble.Compose(bubbleright, (bubble.Width - bubbleright.Width), bubbletr.Height);
            bubble.Compose(bubblebr, bubbletl.Width + bubbletm.Width, bubbletr.Height + bubbleright.Height);
            bubble.Compose(bubblebm, bubblebr.Width, bubble.Height - bubblebm.Height);
            bubble.Compose(bubblebl, 0, bubbletl.Height + bubbleleft.Height);
            bubble.Compose(bubbleleft, 0, bubbletl.Height);
            bubble.Compose(bubbleswmiddle, bubbletl.Width, bubbletl.Height);

            // This fill comes after all pieces are composed and before the text is drawn.
            bubble.FillRGB(
                0x5D,
                0x9C,
                0xE0,
                0,
                0,
                -1,
                -1);

            var renderer = new Fonts.MeltelioRenderer(bubble);

            // Centering with floor: 12 extra width gives an x of 6, and 6 extra height gives a y
            // of 3.
            engine.Draw(
                qquotelayoutresult,
                renderer,
                (int)Math.Floor((bubble.Width - qquotelayoutresult.WidthConsumed) / (double)2),
                (int)Math.Floor((bubble.Height - qquotelayoutresult.HeightConsumed) / (double)2)
            );

            return bubble;
        }

        /// <summary>
        /// Lays out performer and role pairs by index, up to the shorter list. Performers are bold
        /// 17 and right-aligned, roles are regular 15, both in 216-wide boxes of up to 3 lines.
        /// Returns each row's taller height plus 5, and 15 at the end. The out lists always have
        /// equal length.
        /// </summary>
        private static int LayoutCredits(
            IList<string>                                   performers,
            IList<string>                                   roles,
            Fonts.NotoFontSource                        fonts,
            Fonts.Engine                                    engine,
            out List<Fonts.ComplexTextLayoutResult>	        performerLayoutResults,
            out List<Fonts.ComplexTextLayoutResult>	        roleLayoutResults)

        {
            performerLayoutResults = new List<Fonts.ComplexTextLayoutResult>();
            roleLayoutResults = new List<Fonts.ComplexTextLayoutResult>();
            var totalheight = 0;

            var performerformat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("bold", 17));
            var roleformat = new Fonts.ComplexTextFormat(fonts, fonts.GetFont("regular", _quoteFontSize));

            // 2 columns, at most maxwidth.
            var maxwidth = 216;
            for (var i = 0; i < Math.Min(performers.Count, roles.Count); i++)
            {

                var performer = performers[i];
                var role = roles[i];
                var compwidth = (int)Math.Round((double)(maxwidth));

                var performerlayoutresult = new Fonts.ComplexTextLayout(engine)
                {
                    Text = performer,
                    DefaultFormat = performerformat,
                    EatLeadingSpaces = true,
                    WidthAvailable = compwidth,
                    HorizontalTextAlignment = Fonts.HorizontalTextAlignment.Right,
                    MaxLines = 3
                }.Layout();

                var rolelayoutresult = new Fonts.ComplexTextLayout(engine)
                {
                    Text = role,
                    DefaultFormat = roleformat,
                    EatLeadingSpaces = true,
                    WidthAvailable = compwidth,
                    MaxLines = 3
                }.Layout();

                totalheight += Math.Max(performerlayoutresult.HeightConsumed, rolelayoutresult.HeightConsumed);
                totalheight += 5;

                performerLayoutResults.Add(performerlayoutresult);
                roleLayoutResults.Add(rolelayoutresult);
            }

            totalheight += 15;

            return totalheight;
        }

        /// <summary>
        /// Turns each genre into a bubble and packs them greedily into lines at most 452 wide.
        /// Lines are then sorted widest first. Returns the height of the first line, plus each
        /// later line's starting bubble height plus 10, plus _sectionpad. genres must be non-empty
        /// because bubbles[0] is read.
        /// </summary>
        private static int LayoutGenres(
            IList<string>                   genres,
            out List<List<Bitmap>>          genrelines)
        {
            var totalheight = 0;
            var textwidth = _overallwidth - _bordersize*2;

            // group the genre bubbles so they fit on each line.
            var bubbles = genres.Select(x => GenGenreBubble(x, textwidth)).ToList();
            genrelines = new List<List<Bitmap>>();
            var lastlist = new List<Bitmap>();
            genrelines.Add(lastlist);

            // The first line's height is counted up front from its first bubble. Later lines add
            // theirs when they open.
            totalheight += bubbles[0].Height;

            var thislinecumwidth = textwidth;

            foreach (var bubble in bubbles)
            {
                // Each placed bubble uses its width plus 10. With bubbles of 200, 200 and 100: 452
                // leaves 242, then 32, and 100 no longer fits, so it opens a new line with 352
                // left.
                if (bubble.Width <= thislinecumwidth)
                {
                    lastlist.Add(bubble);
                    thislinecumwidth -= bubble.Width;
                    thislinecumwidth -= 10;
                }
                else
                {
                    lastlist = new List<Bitmap>();
                    genrelines.Add(lastlist);
                    lastlist.Add(bubble);
                    thislinecumwidth = textwidth - bubble.Width;
                    totalheight += bubble.Height;
                    totalheight += 10;
                }
            }

            // The comparer returns y's width minus x's width, where width is the bubble widths
            // plus the gaps, so wider lines come first and are drawn first.
            genrelines.Sort((x, y) =>
            (y.Sum(item => item.Width) + (y.Count - 1)
                * _genrebubblepad) - (x.Sum(item => item.Width) + (x.Count - 1)
                * _genrebubblepad)
            );

            totalheight += _sectionpad;

            return totalheight;
        }

        /// <summary>
        /// Backslash-escapes square brackets so text placed inside formatted markup is not read as
        /// tags: "a[b]" becomes "a\[b\]". Null is returned as null.
        /// </summary>
        private static string CalteviaEscape(string str)
        {
            if (str == null)
            {
                return null;
            }
            return str.Replace("[", "\\[").Replace("]", "\\]");
        }

        /// <summary>
        /// Returns img unchanged, or a generic image loaded from resources when img is null.
        /// </summary>
        public static Bitmap EnsureImage(Bitmap img)
        {
            if (img == null)
            {
                return Bitmap.FromFile(AppEnvironment.PathForResource("GenericImages/Generic03.jpg"));
            }
            return img;
        }

    }
}

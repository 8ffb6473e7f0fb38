/*
 * Exposes the Essentials deck's placement, pose, sheet, band-colour and sizing rules to scripts as
 * stateless methods and properties. Each constmethod passes its arguments to a static model type
 * (EssentialsDeck, EssentialsHeroPose, EssentialsSheetPose, EssentialsReflection, EssentialsBand
 * or DropsDeckRules) and returns the result. Some results are converted on the way: a phone flag
 * becomes an EssentialsLayout, a whole pose is narrowed to one field, and enum results cross as
 * text. The class keeps no state besides one shared hidden pose, so scripts may call its members
 * in any order.
 */
using QuameRio;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
		/// <summary>Essentials' script surface for the deck's render rules. The placement
		/// and phasing live in Zalsabex.Client.Models.EssentialsDeck and related types.</summary>
		public sealed class EssentialsScript
		{
				////////////////////////////////////////////////////////////////
				// Pure deck placement. Layout crosses the script boundary as an enum value.
				////////////////////////////////////////////////////////////////

				private static EssentialsLayout L(bool phone)
				{
						// Scripts pass a phone flag; true selects the Phone layout and false
						// selects Desktop, so any method here that takes a bool can only reach
						// these two layouts.
						return phone ? EssentialsLayout.Phone : EssentialsLayout.Desktop;
				}

				/// <summary>
				/// Builds a whole card pose through EssentialsDeck.Pose so each one-field accessor
				/// below can keep just the value it needs.
				/// </summary>
				private static EssentialsCardPose P(EssentialsLayout layout, double offset, bool intro,
						double scale, double w, double h)
				{
						return EssentialsDeck.Pose(layout, offset, intro, scale, w, h);
				}

				/// <summary>
				/// The window and drag methods from here down pass their arguments straight to
				/// EssentialsDeck in the same order, so their ranges and rounding are those of the
				/// model methods.
				/// </summary>
				public int constmethod_window_centre(int index, double drag, double step)
				{
						return EssentialsDeck.WindowCentre(index, drag, step);
				}

				public int constmethod_window_card(int slot, int centre, int cards)
				{
						return EssentialsDeck.WindowCard(slot, centre, cards);
				}

				/// <summary>The phone layout's card window.</summary>
				public int constmethod_phone_window_card(int slot, int centre, int cards)
				{
						return EssentialsDeck.PhoneWindowCard(slot, centre, cards);
				}

				public bool constmethod_drag_starts(double dx)
				{
						return EssentialsDeck.DragStarts(dx);
				}

				public double constmethod_drag_shown(double dx, int index, int count, double step)
				{
						return EssentialsDeck.DragShown(dx, index, count, step);
				}

				public int constmethod_drag_commit(double dx, double step, double fraction)
				{
						return EssentialsDeck.DragCommit(dx, step, fraction);
				}

				/// <summary>Essentials' hide-on-scroll trigger.</summary>
				public bool constmethod_scrolled_away(double scroll, double playerH, double stripH)
				{
						return EssentialsDeck.ScrolledAway(scroll, playerH, stripH);
				}

				/// <summary>
				/// Turns the phone flag into a layout through L before asking for the scale;
				/// band_height, deck_top, deck_height and perspective take the same flag plus a
				/// scale value.
				/// </summary>
				public double constmethod_scale(bool phone, double photoHeight)
				{
						return EssentialsDeck.Scale(L(phone), photoHeight);
				}

				/// <summary>The photo scale re-measured for one band's row.</summary>
				public double constmethod_band_scale(double photoScale, double width, int thumbs)
				{
						return EssentialsDeck.BandScale(photoScale, width, thumbs);
				}

				public double constmethod_band_height(bool phone, double scale)
				{
						return EssentialsDeck.BandHeight(L(phone), scale);
				}

				/// <summary>
				/// The blur comes back as a string, exactly as EssentialsReflection.Blur gives it,
				/// not as a number.
				/// </summary>
				public string constmethod_reflection_blur(bool phone, double scale, double photoWidth,
						double photoHeight, double pixelScale)
				{
						return EssentialsReflection.Blur(L(phone), scale, photoWidth, photoHeight, pixelScale);
				}

				public double constmethod_deck_top(bool phone, double scale)
				{
						return EssentialsDeck.DeckTop(L(phone), scale);
				}

				public double constmethod_deck_height(bool phone, double scale, double playerHeight)
				{
						return EssentialsDeck.DeckHeight(L(phone), scale, playerHeight);
				}

				public double constmethod_perspective(bool phone, double scale)
				{
						return EssentialsDeck.Perspective(L(phone), scale);
				}

				public double constmethod_player_height(double natural, double designPlayer)
				{
						return EssentialsDeck.PlayerHeight(natural, designPlayer);
				}

				/// <summary>
				/// Reads the rotation with intro off, scale 1 and zero width and height, so only
				/// the layout and the offset change the answer; card_opacity and card_z use the
				/// same fixed inputs.
				/// </summary>
				public double constmethod_card_rotate_y(EssentialsLayout layout, double offset)
				{
						return P(layout, offset, false, 1, 0, 0).RotateY;
				}

				public double constmethod_card_opacity(EssentialsLayout layout, double offset)
				{
						return P(layout, offset, false, 1, 0, 0).Opacity;
				}

				public int constmethod_card_z(EssentialsLayout layout, double offset)
				{
						return P(layout, offset, false, 1, 0, 0).Z;
				}

				/// <summary>
				/// Hero poses come from EssentialsHeroPose.PoseIn with its fourth argument fixed to
				/// false; each of the four hero_card methods rebuilds the pose and keeps one of
				/// Left, Top, Width or Height.
				/// </summary>
				private static EssentialsCardPose HP(EssentialsLayout layout, double offset,
						bool intro, double scale, double w, double playerH)
				{
						return EssentialsHeroPose.PoseIn(layout, offset, intro, false, scale, w, playerH);
				}

				public double constmethod_hero_card_left(EssentialsLayout layout, double offset, bool intro,
						double scale, double w, double playerH)
				{
						return HP(layout, offset, intro, scale, w, playerH).Left;
				}

				public double constmethod_hero_card_top(EssentialsLayout layout, double offset, bool intro,
						double scale, double w, double playerH)
				{
						return HP(layout, offset, intro, scale, w, playerH).Top;
				}

				public double constmethod_hero_card_width(EssentialsLayout layout, double offset, bool intro,
						double scale, double w, double playerH)
				{
						return HP(layout, offset, intro, scale, w, playerH).Width;
				}

				public double constmethod_hero_card_height(EssentialsLayout layout, double offset, bool intro,
						double scale, double w, double playerH)
				{
						return HP(layout, offset, intro, scale, w, playerH).Height;
				}

				/// <summary>
				/// Brightness skips the pose and asks EssentialsHeroPose directly, taking a light
				/// flag in place of sizes.
				/// </summary>
				public double constmethod_hero_card_brightness(EssentialsLayout layout, double offset, bool light)
				{
						return EssentialsHeroPose.BoundBrightness(layout, offset, light);
				}

				public double constmethod_hero_step(EssentialsLayout layout, double scale,
						double w, double playerH)
				{
						return EssentialsHeroPose.StepFor(layout, scale, w, playerH);
				}

				public double constmethod_hero_intro_width(EssentialsLayout layout, double scale,
						double w, double playerH)
				{
						return EssentialsHeroPose.IntroWidth(layout, scale, w, playerH);
				}

				public bool constmethod_hero_intro_compact(EssentialsLayout layout, double scale,
						double w, double playerH)
				{
						return EssentialsHeroPose.IntroCompact(layout, scale, w, playerH);
				}

				public double constmethod_hero_credit_left(EssentialsLayout layout, double scale,
						double w, double playerH)
				{
						return EssentialsHeroPose.CreditLeft(layout, scale, w, playerH);
				}

				public double constmethod_hero_credit_top(EssentialsLayout layout, double scale,
						double w, double playerH)
				{
						return EssentialsHeroPose.CreditTop(layout, scale, w, playerH);
				}

				/// <summary>
				/// Unlike the one-field methods, this uses the Pose overload that also takes drag
				/// and light, and wraps the whole result in an EssentialsCardPoseView for the
				/// script.
				/// </summary>
				public EssentialsCardPoseView constmethod_card_pose_dragged(EssentialsLayout layout, double offset,
						bool intro, double scale, double w, double h, double drag, bool light)
				{
						return new EssentialsCardPoseView(EssentialsDeck.Pose(layout, offset, intro,
								scale, w, h, drag, light));
				}

				/// <summary>The sheet's credit line, left edge.</summary>
				public double constmethod_sheet_credit_left(double scale, double w)
				{
						// Passes the width first and the scale second, the reverse of this
						// method's own parameter order.
						return EssentialsSheetPose.CreditLeft(w, scale);
				}

				/// <summary>The sheet's credit line, top edge.</summary>
				public double constmethod_sheet_credit_top(double sheetHeight)
				{
						return EssentialsSheetPose.CreditTop(sheetHeight);
				}

				/// <summary>The sheet's own height.</summary>
				public double constmethod_sheet_height(double uiHeight, double topbar, double footer, double bottomInset)
				{
						return EssentialsSheetPose.SheetHeight(uiHeight, topbar, footer, bottomInset);
				}

				/// <summary>The centred-card scale for a sheet's width and height.</summary>
				public double constmethod_sheet_scale(double w, double h)
				{
						// Sheet scale and box height each run EssentialsSheetPose.Layout
						// separately, so reading both computes the layout twice for the same width
						// and height.
						return EssentialsSheetPose.Layout(w, h).Scale;
				}

				/// <summary>The white box's height for a sheet's width and height.</summary>
				public double constmethod_sheet_box_height(double w, double h)
				{
						return EssentialsSheetPose.Layout(w, h).BoxHeight;
				}

				/// <summary>
				/// Fixed design sizes returned as constants; nothing here multiplies them by a
				/// scale.
				/// </summary>
				public double property_sheet_header_height { get { return 64; } }
				public double property_sheet_title_top { get { return 4; } }
				public double property_sheet_title_height { get { return 32; } }
				public double property_sheet_credit_width { get { return 320; } }
				public double property_sheet_credit_height { get { return 44; } }
				public double property_desktop_thumb { get { return 58; } }
				public double property_desktop_band_gap { get { return 14; } }
				public double property_hero_credit_box_height { get { return 28; } }
				public double property_hero_arrow_size { get { return 52; } }
				public double property_hero_arrow_left { get { return 28; } }
				public double property_hero_arrow_right { get { return 22; } }

				////////////////////////////////////////////////////////////////
				// The caption band's colour decisions, in
				// Zalsabex.Client.Models.EssentialsBand. The look crosses by name.
				////////////////////////////////////////////////////////////////

				private static EssentialsBandLook B(bool photo, bool light)
				{
						// Every band method starts from this look, which is picked from the photo
						// and light flags alone.
						return EssentialsBand.Look(photo, light);
				}

				public string constmethod_band_look(bool photo, bool light)
				{
						// The look crosses the script boundary as its enum name in lower case.
						return B(photo, light).ToString().ToLowerInvariant();
				}

				public string constmethod_band_background(bool photo, bool light, bool classical)
				{
						// Background is the only band method that takes the extra classical flag
						// alongside the look.
						return EssentialsBand.Background(B(photo, light), classical);
				}

				public string constmethod_band_title(bool photo, bool light)
				{
						return EssentialsBand.Title(B(photo, light));
				}

				public string constmethod_band_emphasis(bool photo, bool light)
				{
						return EssentialsBand.Emphasis(B(photo, light));
				}

				public string constmethod_band_subtitle(bool photo, bool light)
				{
						return EssentialsBand.Subtitle(B(photo, light));
				}

				/// <summary>One underlying cell's ink strength.</summary>
				public double constmethod_thumb_opacity(int i, int thumbs, bool light)
				{
						return EssentialsDeck.ThumbOpacity(i, thumbs, light);
				}

				/// <summary>How many cells a strip lays across.</summary>
				public int constmethod_thumb_count(EssentialsLayout layout, int cards)
				{
						return EssentialsDeck.ThumbCount(layout, cards);
				}

				/// <summary>Which layout a browsing stage gets, as text.</summary>
				public string constmethod_layout(bool smallScreen, bool touch, double w, double h)
				{
						// Returns the layout's enum name unchanged, unlike band_look, which
						// lower-cases it.
						return EssentialsDeck.LayoutFor(smallScreen, touch, w, h).ToString();
				}

				/// <summary>The thumb strip's cell count for each layout.</summary>
				public int constmethod_strip_thumbs(EssentialsLayout layout)
				{
						// Calls ThumbCount with int.MaxValue as the card count, so no real deck
						// size enters the result.
						return EssentialsDeck.ThumbCount(layout, int.MaxValue);
				}

				/// <summary>A font size for a design size at the given scale.</summary>
				public double constmethod_font(double designSize, double scale)
				{
						return EssentialsDeck.Font(designSize, scale);
				}

				/// <summary>The font format string for a text object.</summary>
				public string constmethod_format(double designSize, double scale, string face, string color)
				{
						return EssentialsDeck.Format(designSize, scale, face, color);
				}

				/// <summary>One step of the deck's travel for the layout.</summary>
				public double constmethod_deck_step(EssentialsLayout layout)
				{
						return EssentialsDeck.Step(layout);
				}

				/// <summary>The time label's text for a duration in milliseconds.</summary>
				public string constmethod_duration(int ms)
				{
						// The time label's text comes from DropsDeckRules, the same rules type the
						// deck uses for taps and card faces.
						return DropsDeckRules.Duration(ms);
				}

				/// <summary>
				/// Built once from a default pose, with every field at its default value, and the
				/// same view instance is returned on every read.
				/// </summary>
				public EssentialsCardPoseView property_hidden_pose { get; } =
						new EssentialsCardPoseView(default(EssentialsCardPose));
		}
}

/*
 * Holds a fixed table of user-facing error entries and the lookups built over it. All of it is
 * created once, when the class is first touched, and each collection is exposed only through a
 * read-only wrapper, so the collections are never changed afterwards. Entries is the source list:
 * ById indexes it by id, and BrokerAlertMap points broker alert keys at ids in it, while
 * ResolveBrokerAlert reads only BrokerAlertMap and UnmappedAlertId. Static property initializers
 * run in source order, so Entries must stay above ById; if it were moved below, it would still be
 * null when ToDictionary runs, and the class would fail to initialize. A repeated or null id in
 * Entries also makes ToDictionary throw, after which any access to the static properties or
 * methods fails with TypeInitializationException.
 */
using System;
using System.Linq;

namespace Zalsabex.Client.Models
{
	// TYPED CATALOG OF USER-FACING ERRORS.
	// Each entry pairs a catalog id with its presentation, its legacy text and a
	// flag; broker alerts are resolved to catalog ids through BrokerAlertMap, and
	// any broker error alert with no mapping anchors on UnmappedAlertId.
	public static class ErrorCatalog
	{
		// Every entry, ordered by id.
		public static System.Collections.Generic.IReadOnlyList<ErrorCatalogEntry> Entries { get; } = System.Array.AsReadOnly(new ErrorCatalogEntry[] {
			new(
				"account.edit_email_exists",
				ErrorPresentation.Banner,
				"Email address already exists.",
				true),
			new(
				"account.edit_invalid_email",
				ErrorPresentation.Banner,
				"Please enter a valid email",
				true),
			new(
				"account.edit_invalid_first_name",
				ErrorPresentation.Banner,
				"Please enter a valid First name",
				true),
			new(
				"account.edit_invalid_last_name",
				ErrorPresentation.Banner,
				"Please enter a valid Last name",
				true),
			new(
				"account.edit_network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your connection",
				true),
			new(
				"account.edit_network_timeout",
				ErrorPresentation.Banner,
				"Network time out: Please check your connection",
				true),
			new(
				"account.edit_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				true),
			new(
				"account.license_account_issue",
				ErrorPresentation.Fullscreen,
				"There’s a problem with your {product} account, but it’s probably something simple.\n\nTo resolve this, just visit the Accounts page on our website.",
				false),
			new(
				"account.license_status_offline",
				ErrorPresentation.Fullscreen,
				"Please check your internet connection and try again.",
				false),
			new(
				"account.nag_error",
				ErrorPresentation.Banner,
				"{server_text}",
				false),
			new(
				"account.profile_create_failed",
				ErrorPresentation.Inline,
				"There was an Unexpected error: {status}",
				false),
			new(
				"account.profile_create_form_invalid",
				ErrorPresentation.Inline,
				"Please enter a valid name",
				false),
			new(
				"account.profile_edit_failed",
				ErrorPresentation.Inline,
				"There was an Unexpected error: {status}",
				false),
			new(
				"account.profile_edit_form_invalid",
				ErrorPresentation.Inline,
				"Please enter a valid name",
				false),
			new(
				"account.profile_image_too_large",
				ErrorPresentation.Inline,
				"Image too large. Try using a smaller image.",
				false),
			new(
				"account.profile_image_unreadable",
				ErrorPresentation.Inline,
				"Could not load image file",
				true),
			new(
				"account.profile_load_failed",
				ErrorPresentation.Inline,
				"Error retrieving account information",
				false),
			new(
				"app.bookmark_name_required",
				ErrorPresentation.Inline,
				"Enter a name for your bookmark",
				false),
			new(
				"app.content_row_load_failed",
				ErrorPresentation.Inline,
				"Error loading content",
				true),
			new(
				"app.copy_failed",
				ErrorPresentation.Toast,
				"Failed to copy to clipboard",
				false),
			new(
				"app.quill_bind_failed",
				ErrorPresentation.Inline,
				"Server failed to start: {server_text}",
				false),
			new(
				"app.saved_page_load_failed",
				ErrorPresentation.Inline,
				"Error loading saved page",
				false),
			new(
				"app.share_image_save_failed",
				ErrorPresentation.Dialog,
				"Error saving image ({error})",
				false),
			new(
				"app.share_image_upload_failed",
				ErrorPresentation.Inline,
				"Failed to share image",
				false),
			new(
				"app.share_link_generate_failed",
				ErrorPresentation.Toast,
				"Failed to generate link",
				false),
			new(
				"app.share_link_not_available_no_services",
				ErrorPresentation.Dialog,
				"Can’t Access this Content: You don’t have access to this content with your current library/streaming services",
				true),
			new(
				"app.share_link_not_available_region",
				ErrorPresentation.Dialog,
				"Not available in your region",
				true),
			new(
				"app.update_check_failed",
				ErrorPresentation.Inline,
				"There was an error checking for an update.",
				false),
			new(
				"app.version_incompatible",
				ErrorPresentation.Banner,
				"{product} needs an update",
				false),
			new(
				"app.webview_surface_failed",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"backup.already_in_progress",
				ErrorPresentation.Inline,
				"Another backup has already started",
				false),
			new(
				"backup.create_dir_unauthorized",
				ErrorPresentation.Inline,
				"Unable to create backup directory",
				false),
			new(
				"backup.delete_failed",
				ErrorPresentation.Dialog,
				"Delete failed: Please check your backup location and try again.",
				false),
			new(
				"backup.dest_already_exists",
				ErrorPresentation.Banner,
				"Backup destination already exists at this directory",
				false),
			new(
				"backup.dest_invalid_path",
				ErrorPresentation.Banner,
				"Invalid path specified",
				false),
			new(
				"backup.dest_network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your connection",
				false),
			new(
				"backup.dest_network_timeout",
				ErrorPresentation.Banner,
				"Network time out: Please check your connection",
				false),
			new(
				"backup.dest_time_invalid",
				ErrorPresentation.Banner,
				"Please enter a valid time.",
				false),
			new(
				"backup.dest_unauthorized",
				ErrorPresentation.Banner,
				"Failed to get authorization to access your account.",
				false),
			new(
				"backup.dest_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
			new(
				"backup.dir_not_available",
				ErrorPresentation.Inline,
				"Backup directory not available",
				false),
			new(
				"backup.dir_not_found",
				ErrorPresentation.Inline,
				"Cannot find the backup directory",
				false),
			new(
				"backup.drive_full",
				ErrorPresentation.Inline,
				"Selected drive is full",
				false),
			new(
				"backup.last_failed",
				ErrorPresentation.Inline,
				"Backup failed at {time}",
				false),
			new(
				"backup.listing_failed",
				ErrorPresentation.Inline,
				"There was an error retrieving the backup listing ({status}). Please check the backup folder and try again.",
				false),
			new(
				"backup.listing_not_found",
				ErrorPresentation.Inline,
				"No backups found. Please check the backup folder and try again.",
				false),
			new(
				"backup.music_playing",
				ErrorPresentation.Inline,
				"{product} cannot start a backup while music is playing",
				false),
			new(
				"backup.network_stalled",
				ErrorPresentation.Inline,
				"Stalled due to network issues",
				false),
			new(
				"backup.network_unreachable",
				ErrorPresentation.Inline,
				"Unable to connect, please check your internet connection",
				false),
			new(
				"backup.progress_unknown_state",
				ErrorPresentation.Inline,
				"...{state}...",
				false),
			new(
				"backup.restore_disk_full",
				ErrorPresentation.Fullscreen,
				"Restore failed. Disk is full. Please free space and try again.",
				false),
			new(
				"backup.restore_failed_other",
				ErrorPresentation.Fullscreen,
				"Restore failed ({status}). Please try again.",
				false),
			new(
				"backup.restore_folder_unavailable",
				ErrorPresentation.Fullscreen,
				"Restore failed. Please check your backup folder and try again.",
				false),
			new(
				"backup.restore_unexpected",
				ErrorPresentation.Fullscreen,
				"Restore failed due to Unexpected error. Please try again.",
				false),
			new(
				"backup.retention_stalled",
				ErrorPresentation.Inline,
				"Old backups are no longer being removed from this destination. Check that {product} can read and write every file there.",
				false),
			new(
				"backup.unexpected",
				ErrorPresentation.Inline,
				"Error backing up database",
				false),
			new(
				"connection.core_not_compatible",
				ErrorPresentation.Fullscreen,
				"Not compatible",
				false),
			new(
				"connection.core_unreachable",
				ErrorPresentation.Fullscreen,
				"Your {product} Server doesn't seem to be running.",
				false),
			new(
				"connection.core_update_check_failed",
				ErrorPresentation.Fullscreen,
				"",
				false),
			new(
				"connection.device_not_compatible",
				ErrorPresentation.Fullscreen,
				"Not compatible",
				false),
			new(
				"connection.device_update_check_failed",
				ErrorPresentation.Fullscreen,
				"",
				false),
			new(
				"connection.incompatible_versions",
				ErrorPresentation.Fullscreen,
				"Incompatible versions",
				false),
			new(
				"connection.invalid_server_address",
				ErrorPresentation.Inline,
				"Please enter a valid IP address or hostname to scan",
				false),
			new(
				"connection.legacy_branch_mismatch",
				ErrorPresentation.Fullscreen,
				"One of your devices is running {product} Legacy",
				false),
			new(
				"connection.local_server_not_running_choose",
				ErrorPresentation.Inline,
				"Your {product} Server doesn’t seem to be running.",
				false),
			new(
				"connection.local_server_unreachable",
				ErrorPresentation.Fullscreen,
				"Your {product} Server doesn't seem to be running.",
				false),
			new(
				"connection.resume_timeout",
				ErrorPresentation.Fullscreen,
				"Make sure your {product} Server is turned on and that you’re connected to the same network.",
				false),
			new(
				"connection.server_connection_failed",
				ErrorPresentation.Inline,
				"Connection failed",
				false),
			new(
				"connection.server_list_update_required",
				ErrorPresentation.Inline,
				"Update required",
				false),
			new(
				"connection.server_status_unknown",
				ErrorPresentation.Inline,
				"Internal error: {connection_status}",
				false),
			new(
				"connection.software_update_needed",
				ErrorPresentation.Fullscreen,
				"Software update needed",
				false),
			new(
				"connection.upgrade_required",
				ErrorPresentation.Fullscreen,
				"Time for an upgrade",
				false),
			new(
				"device.airplay_code_rejected",
				ErrorPresentation.Dialog,
				"AirPlay code not accepted. Please try again.",
				false),
			new(
				"device.auto_standby_save_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.auto_standby_setup_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.endpoint_unavailable",
				ErrorPresentation.Inline,
				"Zone is not available",
				false),
			new(
				"device.hqplayer_add_failed",
				ErrorPresentation.Dialog,
				"Failed to add HQPlayer",
				false),
			new(
				"device.hqplayer_address_missing",
				ErrorPresentation.Inline,
				"Enter a network address",
				false),
			new(
				"device.raat_refresh_failed",
				ErrorPresentation.Toast,
				"Error refreshing device list: {status}",
				false),
			new(
				"device.raat_server_software_older",
				ErrorPresentation.Inline,
				"Warning: The software running on this {device} is older than the software managing your Audio devices.",
				false),
			new(
				"device.raat_status_failed",
				ErrorPresentation.Inline,
				"Failed: {server_text}",
				false),
			new(
				"device.setup_open_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.setup_restore_defaults_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.setup_save_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.uncertified_roonready",
				ErrorPresentation.Dialog,
				"There's a problem with this device.",
				false),
			new(
				"device.upnp_multicast_listen_failed",
				ErrorPresentation.Toast,
				"upnp_multicast_listen_failed",
				false),
			new(
				"device.volume_limits_save_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.volume_limits_setup_failed",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"device.zone_transfer_failed",
				ErrorPresentation.Dialog,
				"{server_text}",
				false),
			new(
				"dsp.audeze_preset_load_failed",
				ErrorPresentation.Dialog,
				"Error downloading preset: Network error",
				false),
			new(
				"dsp.convolution_filter_invalid",
				ErrorPresentation.Dialog,
				"Error loading convolution filter",
				false),
			new(
				"dsp.ohd_repo_load_failed",
				ErrorPresentation.Inline,
				"There was a problem loading the open headphone database: {err}",
				false),
			new(
				"dsp.parametric_eq_save_failed",
				ErrorPresentation.Toast,
				"Failed to save parametric EQ",
				false),
			new(
				"dsp.preset_name_missing",
				ErrorPresentation.Inline,
				"Enter a name for your preset",
				false),
			new(
				"dsp.sonarworks_load_failed",
				ErrorPresentation.Inline,
				"Sonarworks failed to load",
				false),
			new(
				"dsp.sonarworks_profile_load_failed",
				ErrorPresentation.Inline,
				"Failed to load profile. Check your network connection.",
				false),
			new(
				"edit.artist_create_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				true),
			new(
				"edit.artist_name_invalid",
				ErrorPresentation.Banner,
				"Invalid artist name",
				false),
			new(
				"edit.correction_albumizer_load_failed",
				ErrorPresentation.Dialog,
				"Error: Track Information could not be loaded: {rc}",
				false),
			new(
				"edit.correction_albumizer_save_failed",
				ErrorPresentation.Dialog,
				"Error: Changes could not be saved: {rc}",
				false),
			new(
				"edit.correction_autodetect_failed",
				ErrorPresentation.Inline,
				"Error while trying to detect your album: {status}",
				false),
			new(
				"edit.correction_find_missing_search_failed",
				ErrorPresentation.Dialog,
				"Error: Search could not be completed: {rc}",
				true),
			new(
				"edit.correction_no_match",
				ErrorPresentation.Dialog,
				"Nothing seems to match your album. Don't lose hope! {product}'s metadata service is constantly improving. If your album is a new release, there's a good chance it'll get a good match if you try again in a few days.",
				false),
			new(
				"edit.correction_no_match_identified",
				ErrorPresentation.Dialog,
				"Nothing seems to match your album. Don't lose hope! {product}'s metadata service is constantly improving. If your album is a new release, there's a good chance it'll get a good match if you try again in a few days.\n\nAlternatively, you can revert back to the basic information stored in your files, but unfortunately this means you'll lose access to deeper {product} metadata for This album like credits, lyrics and more.",
				false),
			new(
				"edit.correction_reorder_save_failed",
				ErrorPresentation.Dialog,
				"Error Saving changes. Please try again later.",
				false),
			new(
				"edit.correction_search_network_error",
				ErrorPresentation.Inline,
				"Please check your network connection and try again.",
				false),
			new(
				"edit.correction_search_no_terms",
				ErrorPresentation.Banner,
				"Search for an album or artist.",
				false),
			new(
				"edit.cover_image_bad_file",
				ErrorPresentation.Dialog,
				"Warning: The following files did not get added. Are they valid JPG or PNG files? {files}",
				false),
			new(
				"edit.delete_partial_failed",
				ErrorPresentation.Dialog,
				"Some tracks were not deleted",
				false),
			new(
				"edit.delete_preview_failed",
				ErrorPresentation.Dialog,
				"Error: Unknown error while attempting to delete",
				false),
			new(
				"edit.delete_unconfirmed",
				ErrorPresentation.Banner,
				"Please confirm that you understand this action.",
				false),
			new(
				"edit.genre_parent_invalid",
				ErrorPresentation.Dialog,
				"Error: A genre's parent can not be set to itself or one of its subgenres.",
				false),
			new(
				"edit.group_versions_failed",
				ErrorPresentation.Dialog,
				"Warning: Grouping duplicate albums failed.",
				false),
			new(
				"edit.identify_search_failed",
				ErrorPresentation.Inline,
				"The search failed.",
				false),
			new(
				"edit.identify_suggest_failed",
				ErrorPresentation.Inline,
				"Couldn't look up suggestions",
				false),
			new(
				"edit.image_load_browser",
				ErrorPresentation.Banner,
				"Failed to load image from file browser",
				false),
			new(
				"edit.image_load_clipboard",
				ErrorPresentation.Banner,
				"Failed to load image from clipboard",
				false),
			new(
				"edit.image_load_dragdrop",
				ErrorPresentation.Banner,
				"Failed to load image from drag/drop",
				false),
			new(
				"edit.image_load_too_large",
				ErrorPresentation.Banner,
				"This image is too large",
				false),
			new(
				"edit.image_load_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
			new(
				"edit.too_many_albums",
				ErrorPresentation.Dialog,
				"Warning: Please try this action with {ctx} or fewer albums at a time.",
				false),
			new(
				"extension.setting_invalid",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"extension.status_error",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"library.album_add_slow",
				ErrorPresentation.Toast,
				"Adding This album is taking longer than normal. {product} will keep trying in the background.",
				false),
			new(
				"library.album_disc_version_unavailable",
				ErrorPresentation.Inline,
				"This album is not available to you",
				false),
			new(
				"library.album_load_network",
				ErrorPresentation.Inline,
				"There was a Network error in accessing this album. Please check your internet and try again.",
				false),
			new(
				"library.album_load_unexpected",
				ErrorPresentation.Inline,
				"Unexpected error loading album. Please try again later. ({status})",
				false),
			new(
				"library.album_not_found",
				ErrorPresentation.Inline,
				"This album was not found.",
				false),
			new(
				"library.album_unavailable",
				ErrorPresentation.Inline,
				"Album unavailable. Check your Internet connection or your streaming services settings.",
				false),
			new(
				"library.albums_unavailable",
				ErrorPresentation.Inline,
				"Albums unavailable. Make sure your storage device is connected or check your internet connection and streaming services settings.",
				false),
			new(
				"library.artist_discography_unavailable",
				ErrorPresentation.Inline,
				"Discography unavailable. Make sure your storage device is connected or check your internet connection and streaming services settings.",
				false),
			new(
				"library.artist_load_network",
				ErrorPresentation.Inline,
				"There was a Network error in accessing this performer. Please check your internet and try again",
				false),
			new(
				"library.artist_load_unexpected",
				ErrorPresentation.Inline,
				"Unexpected error loading artist. Please try again later. ({status})",
				false),
			new(
				"library.artist_not_found",
				ErrorPresentation.Inline,
				"This performer was not found",
				false),
			new(
				"library.artist_unavailable",
				ErrorPresentation.Inline,
				"Performer unavailable. Check your Internet connection or your streaming services settings.",
				false),
			new(
				"library.background_work_stale",
				ErrorPresentation.Inline,
				"Background work hasn't run in 7+ days! Consider adjusting your schedule.",
				false),
			new(
				"library.background_work_stale_dialog",
				ErrorPresentation.Dialog,
				"Time for background work!",
				false),
			new(
				"library.cannot_quick_jump",
				ErrorPresentation.Toast,
				"You can't quick jump using this sort method.",
				false),
			new(
				"library.compositions_unavailable",
				ErrorPresentation.Inline,
				"Compositions unavailable. Make sure your storage device is connected or check your internet connection and streaming services settings.",
				false),
			new(
				"library.database_corrupt",
				ErrorPresentation.Fullscreen,
				"There was an issue loading your library.",
				false),
			new(
				"library.database_storage_unavailable",
				ErrorPresentation.Fullscreen,
				"Zalsabex Server is out of storage space",
				false),
			new(
				"library.export_excel_save_failed",
				ErrorPresentation.Dialog,
				"Unable to save Excel file.",
				false),
			new(
				"library.export_excel_too_large",
				ErrorPresentation.Dialog,
				"This library is too large to export to Excel.",
				false),
			new(
				"library.export_failed",
				ErrorPresentation.Alertbar,
				"Export failed to complete",
				false),
			new(
				"library.generic_row_load_failed",
				ErrorPresentation.Inline,
				"Failed to load albums",
				true),
			new(
				"library.genre_not_found",
				ErrorPresentation.Inline,
				"The genre \"{name}\" was not found in your library. It may have existed in the past, but your library no longer has any {name}.",
				false),
			new(
				"library.history_server_update_required",
				ErrorPresentation.Inline,
				"Update required. Please update your server.",
				false),
			new(
				"library.load_cannot_open",
				ErrorPresentation.Fullscreen,
				"This version of {product} cannot open your database.",
				false),
			new(
				"library.load_failed",
				ErrorPresentation.Fullscreen,
				"There was an issue loading your library",
				false),
			new(
				"library.load_incompatible",
				ErrorPresentation.Fullscreen,
				"This version of {product} is not compatible with your database.",
				false),
			new(
				"library.radio_browse_network",
				ErrorPresentation.Inline,
				"Please check your internet connection.",
				false),
			new(
				"library.radio_category_load_failed",
				ErrorPresentation.Inline,
				"There was an error loading the Live Radio category.",
				false),
			new(
				"library.radio_channel_name_missing",
				ErrorPresentation.Banner,
				"Please enter radio station name",
				false),
			new(
				"library.radio_channel_network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your internet connection.",
				false),
			new(
				"library.radio_channel_not_found",
				ErrorPresentation.Banner,
				"{product} could not find a radio station at this URL",
				false),
			new(
				"library.radio_channel_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
			new(
				"library.radio_channel_url_invalid",
				ErrorPresentation.Banner,
				"Please enter a valid HTTP or HTTPS URL",
				false),
			new(
				"library.radio_channel_url_missing",
				ErrorPresentation.Banner,
				"Please enter a valid URL",
				false),
			new(
				"library.radio_station_gone",
				ErrorPresentation.Inline,
				"Station no longer exists",
				false),
			new(
				"library.radio_station_load_failed",
				ErrorPresentation.Inline,
				"Error loading station",
				false),
			new(
				"library.radio_station_network",
				ErrorPresentation.Inline,
				"Please check your internet connection.",
				false),
			new(
				"library.recordings_unavailable",
				ErrorPresentation.Inline,
				"Recordings unavailable. Make sure your storage device is connected or check your internet connection and streaming services settings.",
				false),
			new(
				"library.report_junk_failed",
				ErrorPresentation.Toast,
				"Failed to Report Junk Content :(",
				false),
			new(
				"library.skipped_file_reason",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"library.sqlite_migration_db_size_unknown",
				ErrorPresentation.Dialog,
				"Zalsabex Server could not measure the library database, so it cannot upgrade now.",
				false),
			new(
				"library.sqlite_migration_disk_full",
				ErrorPresentation.Dialog,
				"There is not enough free disk space to upgrade. Free more disk space, then restart Zalsabex Server.",
				false),
			new(
				"library.sqlite_migration_disk_size_unknown",
				ErrorPresentation.Dialog,
				"Zalsabex Server could not measure the free disk space, so it cannot upgrade now.",
				false),
			new(
				"library.sqlite_migration_not_cancelled",
				ErrorPresentation.Dialog,
				"Upgrade not cancelled: Zalsabex Server could not save your answer.",
				false),
			new(
				"library.sqlite_migration_not_started",
				ErrorPresentation.Dialog,
				"Upgrade not started: Zalsabex Server did not accept the upgrade.",
				false),
			new(
				"library.storage_offline",
				ErrorPresentation.Inline,
				"It looks like one of your Storage locations could be offline. Go to Storage settings and make sure everything is connected.",
				false),
			new(
				"library.tag_create_name_invalid",
				ErrorPresentation.Banner,
				"Enter a valid name",
				false),
			new(
				"library.tag_create_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				true),
			new(
				"library.tag_delete_failed",
				ErrorPresentation.Dialog,
				"Error deleting tag: Failed to Delete tag.",
				false),
			new(
				"library.tag_delete_unauthorized",
				ErrorPresentation.Dialog,
				"Error deleting tag: Unable to Delete tag. Confirm you have permission to modify the file and try again.",
				false),
			new(
				"library.tag_not_found",
				ErrorPresentation.Inline,
				"This tag was not found in your library.",
				false),
			new(
				"library.wma_unsyncable_warning",
				ErrorPresentation.Dialog,
				"Windows Media Audio: these files cannot be synced to other devices",
				false),
			new(
				"library.work_load_network",
				ErrorPresentation.Inline,
				"There was a Network error in accessing this work. Please check your internet and try again",
				false),
			new(
				"library.work_load_unexpected",
				ErrorPresentation.Inline,
				"Unexpected error loading work. Please try again later. ({status})",
				false),
			new(
				"library.work_not_found",
				ErrorPresentation.Inline,
				"This composition was not found",
				false),
			new(
				"login.auth_failed",
				ErrorPresentation.Inline,
				"Unexpected error: {status}",
				false),
			new(
				"login.form_invalid",
				ErrorPresentation.Inline,
				"Please enter a valid email address",
				false),
			new(
				"login.reset_email_invalid",
				ErrorPresentation.Inline,
				"Please enter a valid Email address",
				false),
			new(
				"login.reset_failed",
				ErrorPresentation.Inline,
				"Unexpected error: {status}",
				false),
			new(
				"login.sso_error",
				ErrorPresentation.Inline,
				"Unexpected error: {status}",
				true),
			new(
				"network.no_internet",
				ErrorPresentation.Alertbar,
				"No internet access",
				false),
			new(
				"network.page_load_failed",
				ErrorPresentation.Alertbar,
				"Error loading page",
				false),
			new(
				"playback.airplay_not_accepted",
				ErrorPresentation.Toast,
				"{zone} did not allow {product} to play. Play again, and click Allow on the Mac.",
				false),
			new(
				"playback.airplay_refuses_zalsabex",
				ErrorPresentation.Toast,
				"{zone} cannot play from {product}. It refused both AirPlay 2 and AirPlay 1.",
				false),
			new(
				"playback.airplay_unauthorized",
				ErrorPresentation.Toast,
				"{zone} needs to be paired again.",
				false),
			new(
				"playback.device_in_use",
				ErrorPresentation.Toast,
				"Audio device in use",
				false),
			new(
				"playback.device_init_failed",
				ErrorPresentation.Toast,
				"Failed to initialize the Audio device",
				false),
			new(
				"playback.device_open_failed",
				ErrorPresentation.Toast,
				"Failed to open the Audio device",
				false),
			new(
				"playback.endpoint_error",
				ErrorPresentation.Toast,
				"Playback was interrupted because the audio device reported an error.",
				false),
			new(
				"playback.endpoint_firmware_update",
				ErrorPresentation.Toast,
				"{product} lost control of the Audio device because of a firmware update.",
				false),
			new(
				"playback.endpoint_interrupted",
				ErrorPresentation.Toast,
				"Playback was interrupted by another app.",
				false),
			new(
				"playback.endpoint_lost",
				ErrorPresentation.Toast,
				"{product} lost control of the Audio device.",
				false),
			new(
				"playback.endpoint_setup",
				ErrorPresentation.Toast,
				"{product} lost control of the Audio device because it is in setup mode.",
				true),
			new(
				"playback.endpoint_source_deselected",
				ErrorPresentation.Toast,
				"{product} lost control of the Audio device because the input was switched.",
				false),
			new(
				"playback.endpoint_standby",
				ErrorPresentation.Toast,
				"{product} lost control of the Audio device because it was turned off.",
				false),
			new(
				"playback.endpoint_unplugged",
				ErrorPresentation.Toast,
				"Audio device was disconnected.",
				false),
			new(
				"playback.hqplayer_auth_error",
				ErrorPresentation.Toast,
				"Playback Couldn’t Start: Authorization Error",
				false),
			new(
				"playback.hqplayer_connect_failed",
				ErrorPresentation.Toast,
				"Playback failed because {product} couldn't connect to HQPlayer.",
				false),
			new(
				"playback.hqplayer_signature_error",
				ErrorPresentation.Toast,
				"Playback Couldn’t Start: Signature Error",
				false),
			new(
				"playback.hqplayer_version_error",
				ErrorPresentation.Toast,
				"Playback couldn’t start: HQPlayer may require an update.",
				false),
			new(
				"playback.kkbox_account_error",
				ErrorPresentation.Toast,
				"kkbox_account_error",
				true),
			new(
				"playback.kkbox_media_slow",
				ErrorPresentation.Toast,
				"kkbox_media_slow",
				false),
			new(
				"playback.kkbox_not_in_territory",
				ErrorPresentation.Toast,
				"This track is not currently available from KKBox in your region.",
				false),
			new(
				"playback.measurement_in_progress",
				ErrorPresentation.Toast,
				"Wait until Measurement is Complete",
				false),
			new(
				"playback.media_interrupted_slow",
				ErrorPresentation.Toast,
				"Playback was interrupted because media took too long to load.",
				true),
			new(
				"playback.missing_codec",
				ErrorPresentation.Toast,
				"Playback failed because a required CODEC is not available.",
				false),
			new(
				"playback.music_file_corrupt",
				ErrorPresentation.Toast,
				"Playback was interrupted because of a corrupt audio file.",
				false),
			new(
				"playback.music_media_slow",
				ErrorPresentation.Toast,
				"An audio file is loading slowly. This may indicate a performance or hardware problem.",
				false),
			new(
				"playback.no_play_action",
				ErrorPresentation.Toast,
				"No Play actions available - Please visit Settings to customize Play actions",
				false),
			new(
				"playback.no_zone_selected",
				ErrorPresentation.Toast,
				"No Audio device selected! Choose an output below, then try again.",
				false),
			new(
				"playback.nothing_to_play",
				ErrorPresentation.Toast,
				"Nothing to play",
				false),
			new(
				"playback.zenvenex_account_error",
				ErrorPresentation.Toast,
				"This content may not be available, please check with zenvenex.",
				false),
			new(
				"playback.zenvenex_media_slow",
				ErrorPresentation.Toast,
				"zenvenex_media_slow",
				false),
			new(
				"playback.qobuz_account_error",
				ErrorPresentation.Toast,
				"Unable to start streaming. Check your Qobuz account and try again.",
				false),
			new(
				"playback.qobuz_media_slow",
				ErrorPresentation.Toast,
				"Qobuz media is loading slowly. This may indicate a networking or connectivity problem.",
				false),
			new(
				"playback.qobuz_track_unavailable",
				ErrorPresentation.Toast,
				"This track is not currently available from Qobuz.",
				false),
			new(
				"playback.radio_limited_to_library",
				ErrorPresentation.Banner,
				"{radio} limited to library",
				false),
			new(
				"playback.radio_network_ended",
				ErrorPresentation.Toast,
				"Unable to connect to this station. Check your internet connection and try again.",
				true),
			new(
				"playback.radio_network_error",
				ErrorPresentation.Toast,
				"Unable to play this station. Its address may have changed, or it may be temporarily unavailable.",
				false),
			new(
				"playback.radio_offline_network_error",
				ErrorPresentation.Toast,
				"Network error: Limiting {radio} to library",
				false),
			new(
				"playback.radio_offline_seed_not_found",
				ErrorPresentation.Toast,
				"Nothing similar found: Limiting {radio} to library",
				false),
			new(
				"playback.radio_offline_unexpected_error",
				ErrorPresentation.Toast,
				"Unexpected error: Limiting {radio} to library",
				false),
			new(
				"playback.jalvono_source_allocation_failed",
				ErrorPresentation.Toast,
				"Playback failed because too many streams are active.",
				false),
			new(
				"playback.source_select_failed",
				ErrorPresentation.Toast,
				"Audio device refused to switch input to {product}.",
				false),
			new(
				"playback.start_unexpected_error",
				ErrorPresentation.Toast,
				"Unexpected error communicating with Audio device.",
				false),
			new(
				"playback.stopping_too_many_failures",
				ErrorPresentation.Toast,
				"Too many failures. Stopping playback.",
				false),
			new(
				"playback.tidal_media_slow",
				ErrorPresentation.Toast,
				"TIDAL media is loading slowly. This may indicate a networking or connectivity problem.",
				false),
			new(
				"playback.tidal_subscription_error",
				ErrorPresentation.Toast,
				"Unable to start streaming. Check your TIDAL account and try again.",
				false),
			new(
				"playback.tidal_track_unavailable",
				ErrorPresentation.Toast,
				"This track is not currently available from TIDAL.",
				false),
			new(
				"playback.track_start_failed",
				ErrorPresentation.Toast,
				"Playback was interrupted because a track failed to load.",
				false),
			new(
				"playback.tracks_skipped_unavailable",
				ErrorPresentation.Toast,
				"{count} tracks skipped due to unavailability.",
				false),
			new(
				"playback.tracks_still_loading",
				ErrorPresentation.Toast,
				"{n} out of {m} tracks are still loading, please try again.",
				false),
			new(
				"playback.unmapped_alert",
				ErrorPresentation.Toast,
				"{server_text}",
				false),
			new(
				"playback.volume_no_zone",
				ErrorPresentation.Toast,
				"No zone selected",
				false),
			new(
				"playlist.browser_kkbox_signed_out",
				ErrorPresentation.Inline,
				"You aren't currently signed into KKBOX.",
				false),
			new(
				"playlist.browser_load_failed",
				ErrorPresentation.Inline,
				"An error has occurred.",
				false),
			new(
				"playlist.browser_qobuz_signed_out",
				ErrorPresentation.Inline,
				"You aren't currently signed into Qobuz.",
				false),
			new(
				"playlist.browser_tidal_signed_out",
				ErrorPresentation.Inline,
				"You aren't currently signed into TIDAL.",
				false),
			new(
				"playlist.cover_invalid_image",
				ErrorPresentation.Banner,
				"That image couldn't be used. Please choose a PNG or JPEG file.",
				false),
			new(
				"playlist.create_name_invalid",
				ErrorPresentation.Banner,
				"Enter a valid name",
				false),
			new(
				"playlist.create_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				true),
			new(
				"playlist.delete_failed",
				ErrorPresentation.Dialog,
				"Error deleting playlist: Failed to Delete playlist \"{playlist}\". Please try again later.",
				false),
			new(
				"playlist.delete_failed_multiple",
				ErrorPresentation.Dialog,
				"Error deleting playlists: Failed to delete {count} playlists. Please try again later.",
				false),
			new(
				"playlist.delete_unauthorized",
				ErrorPresentation.Dialog,
				"Error deleting playlist: Unable to Delete playlist \"{playlist}\". Confirm you have permission to modify the file and try again.",
				false),
			new(
				"playlist.edit_save_failed",
				ErrorPresentation.Banner,
				"Couldn't save changes. Please try again.",
				false),
			new(
				"playlist.folder_cant_rename",
				ErrorPresentation.Banner,
				"This folder cannot be renamed",
				false),
			new(
				"playlist.folder_invalid_name",
				ErrorPresentation.Banner,
				"Enter a valid name",
				false),
			new(
				"playlist.folder_limit_reached",
				ErrorPresentation.Toast,
				"An error occurred while making changes to a folder",
				false),
			new(
				"playlist.folder_no_subfolders",
				ErrorPresentation.Banner,
				"This folder does not support sub-folders",
				false),
			new(
				"playlist.folder_too_deep",
				ErrorPresentation.Banner,
				"Folder hierarchy is too deep.",
				false),
			new(
				"playlist.folder_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
			new(
				"playlist.grid_load_failed",
				ErrorPresentation.Inline,
				"Failed to load playlists",
				true),
			new(
				"playlist.items_load_failed",
				ErrorPresentation.Inline,
				"There was an error loading your playlist's tracks ({error}).",
				false),
			new(
				"playlist.load_failed",
				ErrorPresentation.Inline,
				"There was an error loading your playlist ({error}).",
				false),
			new(
				"playlist.local_copy_failed",
				ErrorPresentation.Dialog,
				"There was an error saving the playlist",
				false),
			new(
				"playlist.local_copy_replace_failed",
				ErrorPresentation.Dialog,
				"There was an error saving the playlist",
				false),
			new(
				"playlist.mix_items_load_failed",
				ErrorPresentation.Inline,
				"There was an error loading your mix's tracks ({error}).",
				false),
			new(
				"playlist.mix_save_invalid_name",
				ErrorPresentation.Banner,
				"Enter a valid name",
				false),
			new(
				"playlist.move_copied_instead",
				ErrorPresentation.Toast,
				"{copy_instead_of_move_string}: the playlist was copied instead of moved",
				false),
			new(
				"playlist.multiple_unexpected_error",
				ErrorPresentation.Toast,
				"An unexpected error occurred while making changes to your playlists",
				true),
			new(
				"playlist.smart_name_invalid",
				ErrorPresentation.Banner,
				"Enter a valid name",
				false),
			new(
				"playlist.sync_matching_error",
				ErrorPresentation.Toast,
				"{X} tracks couldn't be matched to your streaming service",
				false),
			new(
				"playlist.sync_unknown_error",
				ErrorPresentation.Toast,
				"There was a problem syncing your changes to {streaming_service}",
				false),
			new(
				"playlist.unexpected_error",
				ErrorPresentation.Toast,
				"An unexpected error occurred while making changes to your playlist",
				true),
			new(
				"search.failed",
				ErrorPresentation.Inline,
				"The search failed.",
				false),
			new(
				"search.remote_timeout_library_only",
				ErrorPresentation.Banner,
				"Can't connect to Zalsabex Search. Library results only.",
				false),
			new(
				"search.unreachable",
				ErrorPresentation.Inline,
				"Can't connect to Zalsabex Search.",
				false),
			new(
				"service.authorize_failed",
				ErrorPresentation.Inline,
				"There was an error authorizing with {service}: {status}. Please try again.",
				false),
			new(
				"service.edit_status_disabled",
				ErrorPresentation.Inline,
				"Account is currently disabled. Please enable to continue.",
				false),
			new(
				"service.edit_status_expired",
				ErrorPresentation.Inline,
				"Your account has expired.",
				true),
			new(
				"service.edit_status_reconnect_failed",
				ErrorPresentation.Inline,
				"Failed to reconnect. Please retry later, or edit your account information.",
				false),
			new(
				"service.edit_status_upgrade",
				ErrorPresentation.Inline,
				"Upgrade your {service} account.",
				false),
			new(
				"service.invalid_for_client",
				ErrorPresentation.Banner,
				"This TIDAL account isn't valid for use with {product}",
				false),
			new(
				"service.invalid_password",
				ErrorPresentation.Banner,
				"Please enter a valid password",
				false),
			new(
				"service.invalid_username",
				ErrorPresentation.Banner,
				"Please enter a valid email",
				false),
			new(
				"service.kkbox_login_failed",
				ErrorPresentation.Alertbar,
				"KKBOX login failed",
				false),
			new(
				"service.kkbox_subscription_invalid",
				ErrorPresentation.Alertbar,
				"Upgrade your KKBOX account",
				false),
			new(
				"service.kkbox_wizard_login_failed",
				ErrorPresentation.Inline,
				"There was an Unexpected error: {status}",
				true),
			new(
				"service.lastfm_invalid_password",
				ErrorPresentation.Banner,
				"Please enter a valid password to login to Last.fm",
				false),
			new(
				"service.lastfm_invalid_user",
				ErrorPresentation.Banner,
				"Please enter a valid username to login to Last.fm",
				false),
			new(
				"service.lastfm_login_failed",
				ErrorPresentation.Alertbar,
				"Last.fm login failed",
				false),
			new(
				"service.lastfm_login_form_failed",
				ErrorPresentation.Banner,
				"Failed to log in to Last.fm",
				false),
			new(
				"service.lastfm_unexpected",
				ErrorPresentation.Banner,
				"There was an unexpected error: {status}",
				false),
			new(
				"service.listenbrainz_connect_failed",
				ErrorPresentation.Banner,
				"Failed to connect to ListenBrainz. Please check your user token.",
				false),
			new(
				"service.listenbrainz_login_failed",
				ErrorPresentation.Alertbar,
				"ListenBrainz login failed",
				false),
			new(
				"service.listenbrainz_unexpected",
				ErrorPresentation.Banner,
				"There was an unexpected error: {status}",
				false),
			new(
				"service.network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your connection",
				false),
			new(
				"service.network_timeout",
				ErrorPresentation.Banner,
				"Network time out: Please check your connection",
				false),
			new(
				"service.zenvenex_login_failed",
				ErrorPresentation.Alertbar,
				"zenvenex login failed",
				false),
			new(
				"service.zenvenex_subscription_invalid",
				ErrorPresentation.Alertbar,
				"Upgrade your zenvenex account",
				false),
			new(
				"service.paid_account_required",
				ErrorPresentation.Inline,
				"You need to have a paid account in order to use {service} in Zalsabex",
				false),
			new(
				"service.premium_plus_required",
				ErrorPresentation.Banner,
				"Premium account required",
				false),
			new(
				"service.qobuz_favorite_artists_load_failed",
				ErrorPresentation.Inline,
				"Failed to load artists",
				false),
			new(
				"service.qobuz_login_failed",
				ErrorPresentation.Alertbar,
				"Qobuz login failed",
				false),
			new(
				"service.qobuz_subscription_invalid",
				ErrorPresentation.Alertbar,
				"Upgrade your Qobuz account",
				false),
			new(
				"service.qobuz_wizard_form_invalid",
				ErrorPresentation.Inline,
				"Please enter a valid email",
				false),
			new(
				"service.qobuz_wizard_login_failed",
				ErrorPresentation.Inline,
				"There was an Unexpected error: {status}",
				false),
			new(
				"service.reconnect_failed",
				ErrorPresentation.Inline,
				"Failed to reconnect. Please retry later.",
				false),
			new(
				"service.scrobbler_login_needed_again",
				ErrorPresentation.Inline,
				"Something went wrong, log in again",
				false),
			new(
				"service.status_banned",
				ErrorPresentation.Inline,
				"Premium account required or account is banned",
				false),
			new(
				"service.status_disabled",
				ErrorPresentation.Inline,
				"Disabled",
				false),
			new(
				"service.status_expired",
				ErrorPresentation.Inline,
				"Account expired",
				false),
			new(
				"service.status_invalid_for_client",
				ErrorPresentation.Inline,
				"This TIDAL account isn't valid for use with {product}",
				false),
			new(
				"service.status_login_failed",
				ErrorPresentation.Inline,
				"Failed to login",
				false),
			new(
				"service.status_premium_required",
				ErrorPresentation.Inline,
				"Premium account required",
				false),
			new(
				"service.status_subscription_invalid",
				ErrorPresentation.Inline,
				"Upgrade your TIDAL account",
				false),
			new(
				"service.status_suspended",
				ErrorPresentation.Inline,
				"Account suspended",
				false),
			new(
				"service.status_unexpected",
				ErrorPresentation.Inline,
				"Error: {status}",
				false),
			new(
				"service.subscription_invalid",
				ErrorPresentation.Banner,
				"Upgrade your account.",
				false),
			new(
				"service.suspended",
				ErrorPresentation.Banner,
				"Account has been suspended",
				false),
			new(
				"service.tidal_favorite_artists_load_failed",
				ErrorPresentation.Inline,
				"Failed to load aritists",
				false),
			new(
				"service.tidal_favorites_limit_album",
				ErrorPresentation.Toast,
				"Can't add more albums to your TIDAL account",
				false),
			new(
				"service.tidal_favorites_limit_track",
				ErrorPresentation.Toast,
				"Can't add more tracks to your TIDAL account",
				false),
			new(
				"service.tidal_login_failed",
				ErrorPresentation.Alertbar,
				"TIDAL login failed",
				false),
			new(
				"service.tidal_subscription_invalid",
				ErrorPresentation.Alertbar,
				"Upgrade your TIDAL account",
				false),
			new(
				"service.tidal_wizard_login_failed",
				ErrorPresentation.Inline,
				"There was an Unexpected error: {status}",
				true),
			new(
				"service.unauthorized",
				ErrorPresentation.Banner,
				"Error verifying account, please check your account details. ({status})",
				false),
			new(
				"service.unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error, please check your account details. ({status})",
				false),
			new(
				"service.verify_timeout",
				ErrorPresentation.Inline,
				"We couldn’t verify your account in time",
				false),
			new(
				"settings.arc_port_in_use",
				ErrorPresentation.Inline,
				"Port {port} is already in use. Either change the listening port or close any applications which may be using this port.",
				false),
			new(
				"settings.arc_remote_no_internet",
				ErrorPresentation.Inline,
				"Unable to test {product} ARC access. Check your Internet connection",
				false),
			new(
				"settings.arc_remote_unconfirmed_tailscale_ok",
				ErrorPresentation.Inline,
				"{product} ARC could not confirm access through port forwarding, but Tailscale is connected and can provide remote access to this server.",
				false),
			new(
				"settings.arc_remote_unreachable",
				ErrorPresentation.Inline,
				"{product} ARC was unable to securely access your {product} Server",
				false),
			new(
				"settings.arc_tailscale_down",
				ErrorPresentation.Inline,
				"Tailscale appears to be offline, so remote access is currently unavailable.",
				false),
			new(
				"settings.arc_tailscale_needs_login",
				ErrorPresentation.Inline,
				"Tailscale is not signed in, so remote access is unavailable through that method. Sign in from the {product} OS web configuration page on this device to connect to ARC using Tailscale.",
				false),
			new(
				"settings.arc_tailscale_problem",
				ErrorPresentation.Inline,
				"Tailscale is reporting a problem, so remote access may be impaired.",
				false),
			new(
				"storage.drive_error",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"storage.folder_already_added",
				ErrorPresentation.Dialog,
				"Duplicate folder: This folder has already been added.",
				false),
			new(
				"storage.folder_load_failed",
				ErrorPresentation.Inline,
				"Error loading folder",
				false),
			new(
				"storage.import_location_offline",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"storage.import_location_unavailable",
				ErrorPresentation.Inline,
				"The current import location is not available. Please select another.",
				false),
			new(
				"storage.import_no_locations",
				ErrorPresentation.Dialog,
				"Import error: No import locations are available. Please add or enable one before importing.",
				false),
			new(
				"storage.location_already_exists",
				ErrorPresentation.Banner,
				"This folder has already been added.",
				false),
			new(
				"storage.location_invalid_path",
				ErrorPresentation.Banner,
				"Invalid path specified",
				false),
			new(
				"storage.location_network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your connection",
				false),
			new(
				"storage.location_network_timeout",
				ErrorPresentation.Banner,
				"Network time out: Please check your connection",
				false),
			new(
				"storage.location_offline",
				ErrorPresentation.Inline,
				"This directory is not available. Check the directory or edit this folder if it's been moved.",
				false),
			new(
				"storage.location_offline_summary",
				ErrorPresentation.Inline,
				"{server_text}",
				false),
			new(
				"storage.location_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
			new(
				"storage.new_folder_invalid_name",
				ErrorPresentation.Banner,
				"The Folder name specified contains invalid characters",
				false),
			new(
				"storage.new_folder_invalid_network_path",
				ErrorPresentation.Banner,
				"Invalid network path specified",
				false),
			new(
				"storage.new_folder_invalid_path",
				ErrorPresentation.Banner,
				"Invalid path specified",
				false),
			new(
				"storage.new_folder_network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your connection",
				false),
			new(
				"storage.new_folder_network_timeout",
				ErrorPresentation.Banner,
				"Network time out: Please check your connection",
				false),
			new(
				"storage.new_folder_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
			new(
				"storage.share_access_denied",
				ErrorPresentation.Banner,
				"Could not connect to share: This account does not have access to it",
				false),
			new(
				"storage.share_guest_blocked",
				ErrorPresentation.Banner,
				"Could not connect to share: Windows does not allow guest access. Enter the user name and password of an account on the server",
				false),
			new(
				"storage.share_host_not_found",
				ErrorPresentation.Banner,
				"Could not connect to share: Host not found",
				false),
			new(
				"storage.share_network_error",
				ErrorPresentation.Banner,
				"Network error: Please check your connection",
				false),
			new(
				"storage.share_path_not_found",
				ErrorPresentation.Banner,
				"Invalid network path specified",
				false),
			new(
				"storage.share_unauthorized",
				ErrorPresentation.Banner,
				"Could not connect to share: Unauthorized",
				false),
			new(
				"storage.share_unexpected",
				ErrorPresentation.Banner,
				"There was an Unexpected error: {status}",
				false),
		});

		/// <summary>
		/// This is the target for any error alert whose key has no row in BrokerAlertMap. It names
		/// the Toast entry in Entries whose text is only the {server_text} placeholder. It must
		/// stay equal to an id there, or a ById lookup of an unmapped result would find nothing.
		/// Because it is const, its value is copied into each compiled caller, and reading it does
		/// not trigger the static initialization of Entries or ById. A change to it reaches other
		/// assemblies only after they are rebuilt.
		/// </summary>
		public const string UnmappedAlertId = "playback.unmapped_alert";

		// Id index and broker alert map, both with ordinal key comparison.

		public static System.Collections.Generic.IReadOnlyDictionary<string, ErrorCatalogEntry> ById { get; } = new System.Collections.ObjectModel.ReadOnlyDictionary<string, ErrorCatalogEntry>(Entries.ToDictionary(entry => entry.Id, StringComparer.Ordinal));
		/// <summary>
		/// Keys are broker text_key strings matched exactly and case-sensitively, with no prefix or
		/// pattern matching. For example, "source_select_failed_hqplayer" and
		/// "source_select_failed" are separate keys with separate targets. A key's spelling need
		/// not follow its target id: "tidal_account_error" resolves to
		/// playback.tidal_track_unavailable, and "music_corrupt_error" resolves to
		/// playback.music_file_corrupt. The initializer uses indexer assignment, so a repeated key
		/// silently keeps the last value written, whereas a repeated id in Entries throws.
		/// </summary>
		public static System.Collections.Generic.IReadOnlyDictionary<string, (string ErrorId, bool DropErrorId)> BrokerAlertMap { get; } = new System.Collections.ObjectModel.ReadOnlyDictionary<string, (string ErrorId, bool DropErrorId)>(new System.Collections.Generic.Dictionary<string, (string ErrorId, bool DropErrorId)>(StringComparer.Ordinal){
			// The second tuple item is DropErrorId, which ResolveBrokerAlert reads only for
			// non-error alerts. Among these rows, only radio_network_error sets it, so that key
			// resolves to playback.radio_network_error even when the broker marks the alert as not
			// an error; every other key here yields null in that case. Targets are returned as
			// written, without a check against ById, so each must match an id in Entries. Every
			// target listed here does.
			["upnp_multicast_listen_failed"] = ("device.upnp_multicast_listen_failed", false),
			["airplay_not_accepted"] = ("playback.airplay_not_accepted", false),
			["airplay_refuses_zalsabex"] = ("playback.airplay_refuses_zalsabex", false),
			["airplay_unauthorized"] = ("playback.airplay_unauthorized", false),
			["playback_error_endpoint_device_in_use"] = ("playback.device_in_use", false),
			["playback_error_endpoint_device_init_failed"] = ("playback.device_init_failed", false),
			["playback_error_endpoint_device_open_failed"] = ("playback.device_open_failed", false),
			["playback_error_endpoint_error"] = ("playback.endpoint_error", false),
			["playback_error_endpoint_firmware_update"] = ("playback.endpoint_firmware_update", false),
			["playback_error_endpoint_interrupted"] = ("playback.endpoint_interrupted", false),
			["playback_error_endpoint_lost"] = ("playback.endpoint_lost", false),
			["playback_error_endpoint_setup"] = ("playback.endpoint_setup", false),
			["playback_error_endpoint_source_deselected"] = ("playback.endpoint_source_deselected", false),
			["playback_error_endpoint_standby"] = ("playback.endpoint_standby", false),
			["playback_error_endpoint_unplugged"] = ("playback.endpoint_unplugged", false),
			["auth_error_hqplayer"] = ("playback.hqplayer_auth_error", false),
			["source_select_failed_hqplayer"] = ("playback.hqplayer_connect_failed", false),
			["sig_error_hqplayer"] = ("playback.hqplayer_signature_error", false),
			["version_error_hqplayer"] = ("playback.hqplayer_version_error", false),
			["kkbox_account_error"] = ("playback.kkbox_account_error", false),
			["kkbox_media_slow"] = ("playback.kkbox_media_slow", false),
			["kkbox_not_in_territory"] = ("playback.kkbox_not_in_territory", false),
			["media_interrupted_slow"] = ("playback.media_interrupted_slow", false),
			["playback_error_missing_codec"] = ("playback.missing_codec", false),
			["music_corrupt_error"] = ("playback.music_file_corrupt", false),
			["music_media_slow"] = ("playback.music_media_slow", false),
			["zenvenex_account_error"] = ("playback.zenvenex_account_error", false),
			["zenvenex_media_slow"] = ("playback.zenvenex_media_slow", false),
			["qobuz_account_error"] = ("playback.qobuz_account_error", false),
			["qobuz_media_slow"] = ("playback.qobuz_media_slow", false),
			["qobuz_track_not_available"] = ("playback.qobuz_track_unavailable", false),
			["radio_network_ended"] = ("playback.radio_network_ended", false),
			["radio_network_error"] = ("playback.radio_network_error", true),
			["swim_offline_network_error"] = ("playback.radio_offline_network_error", false),
			["swim_offline_seed_not_found"] = ("playback.radio_offline_seed_not_found", false),
			["swim_offline_unexpected_error"] = ("playback.radio_offline_unexpected_error", false),
			["jalvono_source_allocation_failed"] = ("playback.jalvono_source_allocation_failed", false),
			["source_select_failed"] = ("playback.source_select_failed", false),
			["playback_start_error_unexpected"] = ("playback.start_unexpected_error", false),
			["stopping_too_many_failures"] = ("playback.stopping_too_many_failures", false),
			["tidal_media_slow"] = ("playback.tidal_media_slow", false),
			["tidal_subscription_error"] = ("playback.tidal_subscription_error", false),
			["tidal_account_error"] = ("playback.tidal_track_unavailable", false),
			["playback_error_track_start_failed"] = ("playback.track_start_failed", false),
			["skipped_unavailable_tracks"] = ("playback.tracks_skipped_unavailable", false)
		});

		// RESOLUTION: Maps a broker alert text_key plus its is_error flag to a catalog
		//             error id, or null when the catalog does not handle the alert.
		//             Mapped keys resolve for error alerts, and for non-error alerts
		//             only when their map flag is set; unmapped error alerts resolve
		//             to UnmappedAlertId together with the raw key.
		public static (string ErrorId, string? LegacyText)? ResolveBrokerAlert(
			string? textKey,
			bool isError)
		{
			// The null test is needed because the dictionary behind BrokerAlertMap throws
			// ArgumentNullException for a null key instead of reporting a miss. Lookup uses the
			// ordinal comparer, so "Kkbox_media_slow" misses its row and falls through to the
			// unmapped branch below.
			if (textKey != null && BrokerAlertMap.TryGetValue(textKey, out var mapping))
			{
				// This parses as (isError || mapping.DropErrorId) ? ... : null, since || binds
				// tighter than ?:. Worked cases: ("kkbox_media_slow", true) gives
				// ("playback.kkbox_media_slow", null); ("kkbox_media_slow", false) gives null
				// because that row's flag is false; ("radio_network_error", false) gives
				// ("playback.radio_network_error", null). LegacyText is null on every mapped
				// result, and the raw key is carried only on the unmapped path.
				return isError || mapping.DropErrorId ? (mapping.ErrorId, null) : null;
			}

			// This line is reached for a null key or a key with no map row. ("new_alert_key",
			// true) gives ("playback.unmapped_alert", "new_alert_key"), which keeps the raw key as
			// LegacyText because the unmapped entry's own text is just the {server_text}
			// placeholder. (null, true) gives (UnmappedAlertId, null), and any non-error alert
			// reaching this line gives null. A non-error key absent from the map therefore never
			// resolves, whatever its text.
			return isError ? (UnmappedAlertId, textKey) : null;
		}

		/// <summary>
		/// This is an exact, case-sensitive membership test against ById:
		/// "playback.nothing_to_play" is true and "Playback.nothing_to_play" is false. A null id
		/// goes to the dictionary's ContainsKey, which throws ArgumentNullException rather than
		/// returning false. The first call also triggers the static initialization that builds
		/// Entries, ById and BrokerAlertMap.
		/// </summary>
		public static bool ContainsId(string id) => ById.ContainsKey(id);
	}
}

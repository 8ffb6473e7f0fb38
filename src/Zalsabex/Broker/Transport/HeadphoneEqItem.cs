/*
 * Keeps a headphone EQ preset selection inside a DSP configuration and loads the preset catalogue
 * of vendors, products and EQ presets from a line-per-record JSON database. The database can come
 * from a remote URL, a local file or built-in sample data. The public entry points are SetPreset,
 * SetCustomUrl, Load and ExportToParametricEQ. Each one posts its work onto the item's own thread
 * and sends its callback back through the caller's context. _Load parses the records, links
 * presets to products and products to vendors, and publishes the results to the shared lists. It
 * also caches each parsed catalogue per database URL together with its ETag, so a later 304 reply
 * can reuse it. Every state change goes through a setter that calls OnChanged, which raises the
 * Changed event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex;
using System.Text.Json;
using Zalsabex.Audio;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Http;
using Zalsabex.BitsManagement;
using Zalsabex.FileSystem;
using Zalsabex.JSONExtensions;
using Zalsabex.Analytics;
using HttpMethod = System.Net.Http.HttpMethod;

#nullable enable
namespace Zalsabex.Broker.Transport;

/// <summary>
/// Holds the chosen preset in the item's kdc data under "preset", so it survives a restart. It also
/// holds the vendor and product lists that the last load produced.
/// </summary>
public sealed class HeadphoneEqItem : DspConfigItemImpBase<HeadphoneEqItem>, Zalsabex.Broker.Api.HeadphoneEqItem
{
	/// <summary>
	/// The preset currently applied; BuildImp, the float/MQA flags and the analytics properties all
	/// read it. It stays null when nothing is selected or the saved preset failed to restore.
	/// </summary>
	private OHDPreset? _selected_preset = null;
	/// <summary>
	/// A catalogue entry with the same id as the selected preset whose values differ from the saved
	/// copy, found during a load. SetPreset and the start of every load set it back to null.
	/// </summary>
	private OHDPreset? _updated_preset = null;

	/// <summary>
	/// These four caches are static, so every instance shares them, and they are keyed by the full
	/// database URL. The constructor creates them on first use. They are written together, and only
	/// when a response carried an ETag, so a cached ETag always has cached lists beside it.
	/// </summary>
	private static Dictionary<string, string>? _etags_by_url = null;
	private static Dictionary<string, List<OHDVendor>>? _vendors_by_url = null;
	private static Dictionary<string, List<OHDProduct>>? _products_by_url = null;
	private static Dictionary<string, List<OHDPreset>>? _presets_by_url = null;

	/// <summary>
	/// The lists that callers see through Vendors and Products. Only _Load replaces their contents,
	/// and ClearCurrentData empties them.
	/// </summary>
	private SharedList<Zalsabex.Broker.Api.OHDVendor, TransportThread> _vendors = new SharedList<Zalsabex.Broker.Api.OHDVendor, TransportThread>();
	private SharedList<Zalsabex.Broker.Api.OHDProduct, TransportThread> _products = new SharedList<Zalsabex.Broker.Api.OHDProduct, TransportThread>();

	/// <summary>
	/// The event object is static, so one instance is shared by every HeadphoneEqItem; each firing
	/// passes the sending item as the handler argument.
	/// </summary>
	private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.HeadphoneEqItem>> ChangedEvent = new Concurrency.Event<Action<Broker.Api.HeadphoneEqItem>>();

	/// <summary>
	/// Begins as IsLoading and changes only through SetLoadStatus; LoadStatus exposes it to callers
	/// as the enum name.
	/// </summary>
	private OHDLoadStatus _loadstatus = OHDLoadStatus.IsLoading;

	/// <summary>
	/// When this bit is set and no custom_url is stored, _Load parses TEST_DATA and makes no
	/// request.
	/// </summary>
	private Zalsabex.BitsManagement.Bit _ohd_use_dummy_data = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.transport.dsp.ohd_dummy_data");

    private const string DEFAULT_URL = "https://headphone-presets.example";
    /// <summary>
    /// Picks the database base URL, trying the command-line override first, then the stored
    /// custom_url, then DEFAULT_URL. It strips surrounding whitespace, a trailing
    /// "/database_v1.jsonl" and trailing slashes. For example, " &lt;base&gt;/database_v1.jsonl "
    /// becomes "&lt;base&gt;", and "&lt;base&gt;//" becomes "&lt;base&gt;". _Load then appends
    /// "/database_v1.jsonl" again, so callers may give either the folder or the full file path.
    /// </summary>
    private string GetBaseUrl()
    {
        var baseFromPath = Zalsabex.CommandLine.Get("ohdurloverride");
        string baseUrl = baseFromPath ?? kdc.GetOptString("custom_url") ?? DEFAULT_URL;
        baseUrl = baseUrl.Trim();
        // The suffix is removed before the slashes are trimmed, so a value ending in
        // "database_v1.jsonl/" keeps the file name.
        if (baseUrl.EndsWith("/database_v1.jsonl"))
        {
            baseUrl = baseUrl.Substring(0, baseUrl.Length - "/database_v1.jsonl".Length);
        }
        baseUrl = baseUrl.TrimEnd('/');

		return baseUrl;
    }

    /// <summary>
    /// Sample database in the same format _Load parses: one JSON object per line, with a "type" of
    /// vendor, product or eq and an "id". Every eq record's product_id and every product's
    /// vendor_id must name a record in the same text, or the linking step in _Load throws.
    /// </summary>
    private const string TEST_DATA = @"{""type"":""vendor"",""id"":""sennheiser"",""data"":{""name"":""Sennheiser"",""official_name"":""Sennheiser electronic GmbH & Co. KG"",""blurb"":""Sennheiser is a German audio company specializing in the design and production of a wide range of both consumer and high fidelity products, including microphones, headphones, telephony accessories, and avionics headsets for consumer, professional, and business applications."",""logo"":""assets/02/8f/028f6c981a9e771b396b3e61a2c8a02390e9be06afb9b3d18d081c3ef4243771.png""}}
{""type"":""product"",""id"":""sennheiser_hd650"",""data"":{""name"":""HD650"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sennheiser_test1"",""data"":{""name"":""HDTest1"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sennheiser_test2"",""data"":{""name"":""HDTest2"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sennheiser_test3"",""data"":{""name"":""HDTest3"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sennheiser_test4"",""data"":{""name"":""HDTest4"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sennheiser_test5"",""data"":{""name"":""HDTest5"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sennheiser_test6"",""data"":{""name"":""HDTest6"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sennheiser"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""eq"",""id"":""sennheiser_hd650_sample_hd650"",""data"":{""author"":""Sample Author"",""link"":""http://presets.example"",""details"":""Flat Target • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":45,""gain_db"":3,""q"":0.5},{""type"":""high_shelf"",""frequency"":14000,""gain_db"":5,""q"":0.7},{""type"":""low_shelf"",""frequency"":120,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""sennheiser_hd650""}}
{""type"":""vendor"",""id"":""sony"",""data"":{""name"":""Sony"",""official_name"":""Sony?"",""blurb"":""Sony is a company""}}
{""type"":""product"",""id"":""sony_test1"",""data"":{""name"":""SonyTest1"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sony"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sony_test2"",""data"":{""name"":""SonyTest3"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sony"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""eq"",""id"":""testeq1"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":30,""gain_db"":3,""q"":0.5},{""type"":""high_shelf"",""frequency"":14000,""gain_db"":2,""q"":0.7},{""type"":""low_shelf"",""frequency"":60,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""sony_test1""}}
{""type"":""product"",""id"":""sony_test3"",""data"":{""name"":""SonyTest9"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sony"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""sony_test4"",""data"":{""name"":""SonyTest4"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""sony"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""vendor"",""id"":""apple"",""data"":{""name"":""Apple"",""official_name"":""Apple?"",""blurb"":""Apple is a company""}}
{""type"":""product"",""id"":""apple_test1"",""data"":{""name"":""Airpods 1"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""apple"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""apple_test2"",""data"":{""name"":""Airpods Pro 2"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""apple"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""apple_test3"",""data"":{""name"":""Airpods Max"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""apple"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""apple_test4"",""data"":{""name"":""Beats Studio Pro"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""apple""}}
{""type"":""vendor"",""id"":""samsung"",""data"":{""name"":""Samsung"",""official_name"":""Samsung?"",""blurb"":""Samsung is a company""}}
{""type"":""product"",""id"":""samsung_test1"",""data"":{""name"":""SamsungTest1"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""samsung"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""eq"",""id"":""testeq2"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":90,""gain_db"":3,""q"":1},{""type"":""high_shelf"",""frequency"":12000,""gain_db"":2,""q"":0.7},{""type"":""low_shelf"",""frequency"":80,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""samsung_test1""}}
{""type"":""product"",""id"":""samsung_test2"",""data"":{""name"":""SamsungTest5"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""samsung"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""eq"",""id"":""testeq3"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":200,""gain_db"":3,""q"":0.5},{""type"":""high_shelf"",""frequency"":18000,""gain_db"":2,""q"":0.7},{""type"":""low_shelf"",""frequency"":200,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""samsung_test2""}}
{""type"":""product"",""id"":""samsung_test3"",""data"":{""name"":""SamsungTest3"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""samsung"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""vendor"",""id"":""beyerdynamics"",""data"":{""name"":""Beyerdynamics"",""official_name"":""Beyerdynamics?"",""blurb"":""Beyerdynamics is a company""}}
{""type"":""product"",""id"":""beyerdynamics_test1"",""data"":{""name"":""BeyerdynamicsTest1"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""beyerdynamics"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""product"",""id"":""beyerdynamics_test2"",""data"":{""name"":""BeyerdynamicsTest5"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""beyerdynamics"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
{""type"":""eq"",""id"":""testeq4"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target 1 • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":200,""gain_db"":3,""q"":0.5},{""type"":""high_shelf"",""frequency"":18000,""gain_db"":2,""q"":0.7},{""type"":""low_shelf"",""frequency"":200,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""beyerdynamics_test2""}}
{""type"":""eq"",""id"":""testeq5"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target 2 • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":400,""gain_db"":7,""q"":0.5},{""type"":""high_shelf"",""frequency"":10000,""gain_db"":3,""q"":0.7},{""type"":""low_shelf"",""frequency"":250,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""beyerdynamics_test2""}}
{""type"":""eq"",""id"":""testeq6"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target 3 • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":100,""gain_db"":10,""q"":0.5},{""type"":""high_shelf"",""frequency"":20000,""gain_db"":4,""q"":0.7},{""type"":""low_shelf"",""frequency"":400,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""beyerdynamics_test2""}}
{""type"":""eq"",""id"":""testeq7"",""data"":{""author"":""Test Author"",""link"":""http://presets.example"",""details"":""Flat Target 4 • Bass Boost"",""type"":""parametric_eq"",""parameters"":{""gain_db"":0,""bands"":[{""type"":""low_shelf"",""frequency"":50,""gain_db"":20, ""q"":0.5},{""type"":""high_shelf"",""frequency"":50000,""gain_db"":5,""q"":0.7},{""type"":""low_shelf"",""frequency"":200,""gain_db"":3,""q"":0.8},{""type"":""peak_dip"",""frequency"":1200,""gain_db"":3,""q"":0.5},{""type"":""peak_dip"",""frequency"":8000,""gain_db"":-6,""q"":5.8}]},""product_id"":""beyerdynamics_test2""}}
{""type"":""product"",""id"":""beyerdynamics_test3"",""data"":{""name"":""BeyerdynamicsTest3"",""blurb"":""The Sennheiser HD 650 is a high-end, open-back, over-ear headphone designed primarily for audiophiles, sound engineers, and professional users who require accurate and detailed sound reproduction. Released by Sennheiser, a renowned German audio company, the HD 650 is known for its balanced sound signature, exceptional clarity, and wide soundstage."",""line_art_svg"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.svg"",""type"":""headphones"",""subtype"":""over_the_ear"",""vendor_id"":""beyerdynamics"",""line_art_96x64_png"":""assets/31/13/31138e0c49d86b1c4b81c074b0b8157b8662512b1a9a92c814a4808e9060d65f.v1.96x64.png""}}
";

    /// <summary>
    /// Restores a saved selection from the config data. The saved preset may carry embedded
    /// "vendor" and "product" objects, so the selection is usable before any database load.
    /// </summary>
    public HeadphoneEqItem(DspConfig config, JDictionary data)
        : base(config, data, true)
    {
        Log.WriteDebug("HeadphoneEqItem constructor start");
		// The ??= assignments create the static caches only once and leave later instances using
		// the same dictionaries.
		_etags_by_url ??= new Dictionary<string, string>();
		_vendors_by_url ??= new Dictionary<string, List<OHDVendor>>();
		_products_by_url ??= new Dictionary<string, List<OHDProduct>>();
		_presets_by_url ??= new Dictionary<string, List<OHDPreset>>();

        if (data.TryGetValue("preset", out var preset_obj))
        {
            try
            {
                var preset_data = (JDictionary) preset_obj;
                // A saved "base_url" wins over the current configuration, so restored objects keep
                // the base they were saved with. A "file:" base is replaced by DEFAULT_URL, as
                // _Load does for local files.
                var base_url = preset_data.GetOptString("base_url") ?? GetBaseUrl();
                var baseurl = base_url.StartsWith("file:") ? DEFAULT_URL : base_url;
                // The JDictionary is written to one line of JSON and parsed again into a
                // JsonElement, because the OHD constructors take a JsonElement.
                var jsonElement = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(preset_data.ToOneLine());
                OHDPreset preset_preset = new OHDPreset(config, jsonElement, preset_data);
                // Vendor and product are restored only when both are present; otherwise the preset
                // keeps no product, and GetTransportProduct will return null.
                if (preset_data.TryGetValue("vendor", out var vendor_data) && preset_data.TryGetValue("product", out var product_data))
                {
                    var vendorJsonElement = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(((JDictionary)vendor_data).ToOneLine());
                    var productJsonElement = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(((JDictionary)product_data).ToOneLine());
                    OHDVendor vendor = new OHDVendor(vendorJsonElement, baseurl);
                    OHDProduct product = new OHDProduct(productJsonElement, baseurl);
                    product.Vendor = vendor;
                    preset_preset.Product = product;
                }
                // Writes back the preset object's Data, so kdc holds whatever the OHDPreset
                // constructor kept from the saved data.
                kdc["preset"] = preset_preset.Data;
                _selected_preset = preset_preset;
            }
            catch (Exception e)
            {
                Log.WriteWarning("Failed to load HeadphoneEqItem: {0}", e.Message);
            }
		}
	}

    /// <summary>
    /// Logger for this component, switched on by the ohd_debug bit gate.
    /// </summary>
    public static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("open headphone database", "ohddebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.transport.dsp.ohd_debug"));

    public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDVendor> Vendors => _vendors;

    public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct> Products => _products;

    /// <summary>
    /// SelectedPreset and UpdatedPreset read their fields through the base class's Read rather than
    /// directly.
    /// </summary>
    public Zalsabex.Broker.Api.OHDPreset? SelectedPreset => Read<Zalsabex.Broker.Api.OHDPreset?>(self => self._selected_preset);
    public Zalsabex.Broker.Api.OHDPreset? UpdatedPreset => Read<Zalsabex.Broker.Api.OHDPreset?>(self => self._updated_preset);

    public string BaseUrl => Read(self => self.GetBaseUrl());

    public string? CustomUrl => Read(self => self.kdc.GetOptString("custom_url"));

    public string LoadStatus => Read(self => self._loadstatus.ToString());

    /// <summary>
    /// Adds nothing when no preset is selected. Product and vendor names may be stored as null when
    /// the preset has no product, or the product has no vendor.
    /// </summary>
    internal void AddHeadphoneEqAnalyticsProps(IDictionary<string, PropertyValue> props)
	{
        if (_selected_preset != null)
        {
            props["headphone_eq_preset_id"] = _selected_preset.PresetId;
            props["headphone_eq_preset_author"] = _selected_preset.Author;
            props["headphone_eq_preset_product_name"] = _selected_preset.Product?.Name;
            props["headphone_eq_preset_vendor_name"] = _selected_preset.Product?.Vendor?.Name;
            props["headphone_eq_preset_custom_repository_url"] = CustomUrl;
        }
	}

	/// <summary>
	/// Only a version-3 config on a module that supports open headphones is changed. It moves to
	/// version 4 and gets a new ohd_presets item that starts disabled. Other versions, and
	/// unsupported modules, are left as they are.
	/// </summary>
	internal static void MigrateDspConfigIfNeeded(Module module, JDictionary data)
	{
		if (data.GetInt("version") == 3 && module.SupportsOpenHeadphones)
		{
			// new thing in version 4
			data["version"] = 4;
			data.GetList("items").Add(new JDictionary { { "type", "ohd_presets" }, { "enabled", false } });
		}
	}

	/// <summary>
	/// Sends the analytics event only while the item is enabled, so a selection made on a disabled
	/// item reports nothing unless SetEnabled has already turned it on.
	/// </summary>
	internal void ReportPresetSelected()
	{
        if (IsEnabled)
        {
            var props = new Dictionary<string, PropertyValue>();
            AddHeadphoneEqAnalyticsProps(props);

            EventManager.Instance.Report(new Zalsabex.Analytics.Event { Type = "core.transport.dsp.headphone_eq.preset_selected", Properties = props });
        }
	}

    /// <summary>
    /// Runs on the item's thread through Post and always reports Success through the caller's
    /// context. Selecting a preset clears any pending updated-preset notice first, so an old notice
    /// cannot outlive the selection it referred to.
    /// </summary>
    public void SetPreset(Zalsabex.Broker.Api.OHDPreset? apipreset, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            OHDPreset? preset = (OHDPreset?)apipreset;
            Log.WriteDebug("[ohd_presets] setting preset to {0}", preset == null ? "(null)" : preset);
            WriteBarrier();
            SetUpdatedPreset(null);
            // A null preset clears the selection and removes "preset" from kdc but leaves the
            // enabled state as it was.
            if (preset == null)
            {
                _selected_preset = null;
                kdc.Remove("preset");
                Update();
            }
            else
            {
                // Puts the base URL and the raw product and vendor JSON into the preset data. This
                // is what lets the constructor restore the full selection later without loading
                // the database.
                var base_url = GetBaseUrl();
                var baseurl = base_url.StartsWith("file:") ? DEFAULT_URL : base_url;
                preset.Data["base_url"] = baseurl;
                if (preset.Product != null)
                {
                    preset.Data["product"] = ((OHDProduct)preset.Product).RawJson.ToJDictionary();
                }
                if (preset.Product?.Vendor != null)
                {
                    preset.Data["vendor"] = ((OHDVendor)preset.Product.Vendor).RawJson.ToJDictionary();
                }
                kdc["preset"] = preset.Data;
                _selected_preset = preset;
                // A disabled item is turned on by selecting a preset. Update is called directly
                // only in the already-enabled branch.
                if (!IsEnabled)
                {
                    SetEnabled(true);
                }
                else
                {
                    Update();
                }
                ReportPresetSelected();
            }
            Log.WriteDebug("[ohd_presets] after setting preset to {0}", _selected_preset == null ? "(null)" : _selected_preset.PresetId);
            clientcx.Post(() => cb_result.Invoke(Status.Success));
        });
    }


    /// <summary>
    /// Empties both shared lists and raises Changed; used before a reload and whenever a load ends
    /// in an error status.
    /// </summary>
    private void ClearCurrentData()
    {
        WriteBarrier();
        _products.Clear();
        _vendors.Clear();
        OnChanged();
    }

    /// <summary>
    /// Any status other than Success or IsLoading also clears the vendor and product lists. In that
    /// case Changed fires twice, once from ClearCurrentData and once here.
    /// </summary>
    internal void SetLoadStatus(OHDLoadStatus status)
    {
        WriteBarrier();
        _loadstatus = status;
        if (_loadstatus != OHDLoadStatus.Success && _loadstatus != OHDLoadStatus.IsLoading)
        {
            ClearCurrentData();
        }
        OnChanged();
    }

    internal void SetUpdatedPreset(OHDPreset? preset)
    {
        WriteBarrier();
        _updated_preset = preset;
        OnChanged();
    }

    /// <summary>
    /// Fails with InvalidOperation when there is no selection, or when the selected preset has no
    /// parametric equalizer. Otherwise it saves that equalizer under the given name and passes
    /// cb_result on to the config's preset store.
    /// </summary>
    public void ExportToParametricEQ(string name, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            if (_selected_preset?.ParametricEqualizer == null)
            {
                Log.WriteWarning("[ohd_presets] attempting to export a non-parametric eq preset, this is not allowed");
                clientcx.Post(() => cb_result.Invoke(Status.InvalidOperation));
                return;
            }
            _config.ParametricEqualizerPresets.Save(_selected_preset.ParametricEqualizer, name, cb_result);
        });
    }

    /// <summary>
    /// Fetches, parses and links the catalogue, then publishes it. It is async void, so callers
    /// learn the outcome only through cb_result. Each path, including the early returns and both
    /// catch blocks, sets a final load status and calls cb_result once. That call runs on whatever
    /// context the awaits resume on, which is why Load and SetCustomUrl repost it to the caller's
    /// context.
    /// </summary>
    private async void _Load(Base.ResultCallback cb_result)
    {
        Log.WriteDebug("FetchPresets start");
        SetUpdatedPreset(null);
        SetLoadStatus(OHDLoadStatus.IsLoading);
        var baseurl = GetBaseUrl();

        var dburl = baseurl + "/database_v1.jsonl";
        Dictionary<string, OHDVendor> vendors = new Dictionary<string, OHDVendor>();
        Dictionary<string, OHDProduct> products = new Dictionary<string, OHDProduct>();
        Dictionary<string, OHDPreset> presets = new Dictionary<string, OHDPreset>();

        TextReader? reader = null;
        string? etag_value = null;

		IHttpResult? hres = null;
        string? line = null;

        try
        {
            // Sample data is used only when no custom_url is stored, so a user-set URL always
            // overrides the dummy-data bit.
            if (kdc.GetOptString("custom_url") == null && _ohd_use_dummy_data.GetBool(false))
            {
                Log.WriteDebug("using dummy data");
                reader = new StringReader(TEST_DATA);

				// The local file and sample data paths pass DEFAULT_URL as the base to the vendor
				// and product constructors, not the local path.
				baseurl = DEFAULT_URL;
            }
            else if (dburl.StartsWith(@"file:\"))
            {
				Log.WriteDebug("using local file: {0}", dburl);
                reader = new StreamReader(File.OpenRead(dburl.Substring(7)));
                baseurl = DEFAULT_URL;
            }
            else if (Uri.IsWellFormedUriString(dburl, UriKind.Absolute))
            {
                Log.WriteDebug("using web url: {0}", dburl);
                var hparams = new Base.EasyHttp.Params() { Url = dburl };
                // A conditional request is sent only when an ETag is cached for this exact URL. As
                // a result, a 304 can only follow a load that filled the caches.
                if (_etags_by_url!.TryGetValue(dburl, out var prev_etag))
                {
                    hparams.Headers = new();
                    hparams.Headers["If-None-Match"] = prev_etag;
                }
				hres = await Base.EasyHttp.QueryAsync(HttpMethod.Get, hparams, CancellationToken.None, null);

                // On 304 the cached lists are copied into fresh dictionaries, and reader stays
                // null. Parsing and linking are skipped because the cached objects were linked
                // when they were first loaded. This path also never sets an updated preset.
                if (hres.StatusCode == 304) // Not Modified
                {
                    Log.WriteDebug("using cached data");
                    if (_vendors_by_url!.TryGetValue(dburl, out var prev_vendors))
                    {
                        // ToDictionary throws if two cached items share an id, but the cached
                        // lists came from dictionaries, so ids are unique.
                        vendors = prev_vendors.ToDictionary(v => v.VendorId);
                    }
                    if (_products_by_url!.TryGetValue(dburl, out var prev_products))
                    {
                        products = prev_products.ToDictionary(p => p.ProductId);
                    }
                    if (_presets_by_url!.TryGetValue(dburl, out var prev_presets))
                    {
                        presets = prev_presets.ToDictionary(d => d.PresetId);
                    }

                }
                else if (hres.StatusCode == 404)
                {
                    Log.WriteWarning("[rohd] While fetching, status: NotFound");
                    SetLoadStatus(OHDLoadStatus.NotFound);
                    cb_result.Invoke(Status.NotFound);
                    return;
                }
                else if (hres.StatusCode != 200)
                {
                    Log.WriteWarning("[rohd] While fetching, status: {0}, body: {1}", hres.StatusCode, await hres.GetStringAsync());
                    SetLoadStatus(OHDLoadStatus.NetworkError);
                    cb_result.Invoke(Status.NetworkError);
                    return;
                }
                else
                {
                    reader = new StreamReader(hres.GetStream());
                    // The ETag is kept only for the success path; the caches are written further
                    // down if it is non-blank.
                    etag_value = hres.Headers["ETag"];

                }
            }
            else
            {
                // A base that is neither sample data, a "file:\" path nor a well-formed absolute
                // URI gives InvalidUrl and clears the lists.
                SetLoadStatus(OHDLoadStatus.InvalidUrl);
                cb_result.Invoke(new Status("InvalidUrl"));
                return;
            }

            OHDPreset? updated_preset = null;

            // Only here if at least one case successfully acquired data for reader
            if (reader != null)
            {
                // Reading is pipelined: the next line's read is started before the current line is
                // parsed and awaited at the end of the loop. Parsing and I/O overlap, and line
                // always holds the record being parsed, for the error log.
                line = await reader.ReadLineAsync();
                while (line != null)
                {
                    var t_line = reader.ReadLineAsync();

					// A line that is not valid JSON, or has no "type", throws an exception other
					// than InvalidDataException. It is reported as UnexpectedError, not
					// InvalidRemoteData.
					var fulldata = JsonSerializer.Deserialize<System.Text.Json.JsonElement>(line);

                    var typename = fulldata.GetProperty("type").GetString();

                    switch (typename)
                    {
                        case "vendor":
                            var v = new OHDVendor(fulldata, baseurl);
                            // Dictionary.Add throws on a repeated id, so a duplicate vendor,
                            // product or eq record fails the whole load with UnexpectedError.
                            vendors.Add(v.VendorId, v);
                            break;
                        case "product":
                            var p = new OHDProduct(fulldata, baseurl);
                            products.Add(p.ProductId, p);
                            break;
                        case "eq":
                            var d = new OHDPreset(_config, fulldata, fulldata.ToJDictionary());
                            presets.Add(d.PresetId, d);
                            break;
                        default:
                            // An unknown record type is the one case reported as
                            // InvalidRemoteData, through the InvalidDataException handler below.
                            throw new InvalidDataException($"type {typename} is not a valid item type, expected 'vendor' | 'product' | 'eq'");
                    }

                    line = await t_line;
                }

                // assign vendor to product, and product to vendor
                // assign preset to product, and product to preset

                var updated_preset_id = kdc.EnsureJDictionary("preset").GetOptString("id");

                foreach (var preset in presets.Values)
                {
                    // An eq record whose product_id names no product makes the indexer throw
                    // KeyNotFoundException, which aborts the load. The same holds for a product
                    // whose vendor_id is unknown.
                    var product = products[preset.ProductId];

                    preset.Product = product;
                    product.AddPreset(preset);
                    if (updated_preset_id == preset.PresetId)
                    {
                        updated_preset = preset;
                    }
                }

                foreach (var product in products.Values)
                {
                    var vendor = vendors[product.VendorId];

                    product.Vendor = vendor;
                    vendor.AddProduct(product);
                    // Products are linked after all presets, so each product's Presets list is
                    // already complete when it is copied into its vendor.
                    vendor.AddPresets(product.Presets);
                }
            }

            // The shared lists are published before the status changes to Success, so observers
            // reacting to Success see the new data.
            _vendors.Replace(vendors.Values.Select(x => (Zalsabex.Broker.Api.OHDVendor)x));
            _products.Replace(products.Values.Select(x => (Zalsabex.Broker.Api.OHDProduct)x));

            // Local file and sample loads have no ETag, so they never populate or replace the
            // per-URL caches.
            if (!string.IsNullOrWhiteSpace(etag_value))
            {
                _etags_by_url![dburl] = etag_value;
                _vendors_by_url![dburl] = vendors.Values.ToList();
                _products_by_url![dburl] = products.Values.ToList();
                _presets_by_url![dburl] = presets.Values.ToList();
            }

            // An updated preset is raised only when a selection exists and IsPresetUpdated reports
            // a difference between it and the catalogue copy. Finding the same id is not enough.
            if (updated_preset != null && _selected_preset != null && _selected_preset.IsPresetUpdated(updated_preset))
            {
                Log.WriteTrace("updated values found for preset: " + updated_preset.PresetId);
                SetUpdatedPreset(updated_preset);
            }

			SetLoadStatus(OHDLoadStatus.Success);
            cb_result.Invoke(Status.Success);
            // The preset count comes from the local dictionary, because presets have no shared
            // list; the other two counts come from the shared lists.
            Log.WriteDebug($"finished fetching new data: {presets.Count} presets, {_products.Count} products, {_vendors.Count} vendors");
        }
        catch (InvalidDataException e)
        {
            // Both handlers log the record being parsed when there is one, and mark the load as
            // DatabaseError, which also clears the lists. They differ only in the status passed to
            // the callback.
            if (line != null)
            {
                Log.WriteException("fetching presets data, last data line:\n" + line + "\nexception", e);
            }
            else
            {
                Log.WriteException("fetching presets data", e);
            }
            SetLoadStatus(OHDLoadStatus.DatabaseError);
            cb_result.Invoke(Status.InvalidRemoteData);
        }
        catch (Exception e)
        {
            if (line != null)
            {
                Log.WriteException("fetching presets data, last data line:\n" + line + "\nexception", e);
            }
            else
            {
                Log.WriteException("fetching presets data", e);
            }
            SetLoadStatus(OHDLoadStatus.DatabaseError);
            cb_result.Invoke(Status.UnexpectedError);
        }
        finally
        {
            // Runs on every path, including the early returns for 404, other HTTP errors and
            // invalid URLs.
            reader?.Dispose();
            hres?.Dispose();
        }
    }

    /// <summary>
    /// Clears the lists, stores the new URL (or removes it when the value is null or empty), and
    /// reloads. After the load, in every outcome, the config is updated with init: true and Changed
    /// fires before the result goes back to the caller's context.
    /// </summary>
    public void SetCustomUrl(string value, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            WriteBarrier();

			ClearCurrentData();
			if (String.IsNullOrEmpty(value))
			{
				kdc.Remove("custom_url");
			}
			else
			{
				kdc["custom_url"] = value;
			}
            _Load(res =>
            {
                _config.Update(init: true);
                OnChanged();
				clientcx.Post(() => cb_result.Invoke(res));
            });
        });
    }

    /// <summary>
    /// Builds a transport-level product description from the selected preset, but only when the
    /// item is enabled and the preset has a product. The vendor's display name prefers OfficialName
    /// and falls back to Name, while friendly_name always uses Name.
    /// </summary>
    public Product? GetTransportProduct()
    {
        if (!IsEnabled || _selected_preset == null || _selected_preset.Product == null)
        {
            return null;
        }
        var product = (Broker.Api.OHDProduct)_selected_preset.Product;
        JDictionary product_data = new JDictionary
        {
            { "id", product.ProductId },
            { "name", product.Name },
            { "friendly_name", product.Vendor.Name + " " + product.Name },
            { "line_art_image", product.LineArtPng?.Url },
            { "vendor",  new JDictionary
                {
                    { "id", product.Vendor.VendorId },
                    { "name", product.Vendor.OfficialName ?? product.Vendor.Name },
                    { "friendly_name", product.Vendor.Name },
                    { "signal_path_image", product.Vendor.Logo?.Url }
                }
            }
        };

        // The vendor dictionary is built once inside product_data and then read back out to build
        // the Vendor, so both objects carry the same values.
        return new Zalsabex.Broker.Transport.Product(null, product_data,
            new Vendor(null, product_data.GetObject<JDictionary>("vendor", o => o.ToJDictionary()))
        );

    }

	/// <summary>
	/// Public reload: posts to the item's thread, runs _Load, and sends the result back through the
	/// caller's context without touching the config.
	/// </summary>
	public void Load(Base.ResultCallback cb_result)
	{
		Post(clientcx =>
		{
            _Load(res =>
            {
				clientcx.Post(() => cb_result.Invoke(res));
            });
		});
	}

    /// <summary>
    /// With no selected preset, all three flags are false, matching BuildImp's choice to leave the
    /// stream untouched.
    /// </summary>
    public override bool RequiresFloatStream => _selected_preset != null && _selected_preset.RequiresFloatStream;
    public override bool HasMQACompatibleDSP => _selected_preset != null && _selected_preset.HasMQACompatibleDSP;
    public override bool HasMQAIncompatibleDSP => _selected_preset != null && _selected_preset.HasMQAIncompatibleDSP;

    /// <summary>
    /// Without a selection the stream passes through unchanged. With one, the preset builds its
    /// stage, adds to signal_path and returns the resulting stream.
    /// </summary>
    protected override AudioStream? BuildImp(AudioEnv env, AudioStream? stream, List<SignalPathElement> signal_path)
    {
        if (_selected_preset == null)
        {
            return stream;
        }

        return _selected_preset.Build(env, stream!, signal_path);
    }

    /// <summary>
    /// Handlers are stored in the static ChangedEvent through the base class's AddHandler and
    /// RemoveHandler.
    /// </summary>
    public event Action<Broker.Api.HeadphoneEqItem> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Called by every setter and by SetCustomUrl after a reload; each call fires the shared event
    /// with this item as the argument.
    /// </summary>
    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }
}

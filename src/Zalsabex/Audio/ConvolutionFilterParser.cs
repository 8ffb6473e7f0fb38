/*
 * Turns an uploaded convolution filter, either a single audio file or a zip archive, into a
 * ConvolutionFilterParseResult holding ConvolutionFilterSpec objects. Parse dispatches on the
 * lower-cased extension. For a zip it first decodes every audio entry into a spec with one path
 * per channel. It then parses each .cfg entry, whose paths borrow impulse responses from those
 * audio specs, so the audio pass must come first. Cfg specs take precedence over plain audio
 * specs, and any recorded error marks the result failed and empties its specs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Base;
using Base.IO;
using ICSharpCode.SharpZipLib.Zip;
using Zalsabex.Audio;

namespace Zalsabex.Audio;

public static class ConvolutionFilterParser
{
    /// <summary>
    /// Only spaces and tabs separate fields. Lines are trimmed of all whitespace first.
    /// </summary>
    private static readonly char[] _whitespace = new char[]{ ' ', '\t' };

    public static ConvolutionFilterParseResult Parse( string filename, byte[] data )
    {
        var ret = new ConvolutionFilterParseResult();
        var ext = LongPath.GetExtension( filename ).ToLowerInvariant();

        // Audio specs are keyed by the lower-cased full zip entry name, which is what cfg lines
        // are matched against. Entries that differ only in case overwrite each other, and
        // cfg_specs is keyed the same way.
        var wav_specs = new Dictionary<string,ConvolutionFilterSpec>();
        var cfg_specs = new Dictionary<string,ConvolutionFilterSpec>();

        // One AudioEnv serves every decoder and buffer created while parsing, and it is disposed
        // when parsing ends.
        using( var env = new AudioEnv( null, null ) ) {
            // Returns null after logging if anything fails; the caller then records
            // failed_to_parse_audio_file.
            Func<string,Stream,ConvolutionFilterSpec?> read_wav_or_flac = ( fn, stream ) =>
            {
                try {
                    var fn_ext = LongPath.GetExtension( fn ).ToLowerInvariant();
                    // Raw impulse responses: .dbl holds 8-byte doubles and .pcm holds 4-byte
                    // floats, read by BinaryReader in little-endian order into a single mono path.
                    // The file carries no rate, so FilterSampleRate is 0 and only decoded files
                    // are marked standalone.
                    if( fn_ext == ".dbl" || fn_ext == ".pcm" ) {
                        var spec = new ConvolutionFilterSpec {
                            FilterSampleRate = 0,
                            InputChannels = 1,
                            OutputChannels = 1,
                            OutputChannelLayout = StreamChannelLayout.Mono,
                        };

                        // The sample count comes from the stream length, so trailing bytes that do
                        // not fill a whole sample are ignored. A 100-byte .pcm gives 25 samples,
                        // and a 100-byte .dbl gives 12.
                        var expected_samples = (int)(fn_ext == ".dbl" ? stream.Length / 8: stream.Length / 4);
                        var pcmbuf = new double[expected_samples];
                        using( var sr = new BinaryReader( stream ) ) {
                            if( fn_ext == ".dbl" ) {
                                for( int ii = 0; ii < expected_samples; ++ii )
                                    pcmbuf[ii] = sr.ReadDouble();
                            } else {
                                for( int ii = 0; ii < expected_samples; ++ii )
                                    pcmbuf[ii] = sr.ReadSingle();
                            }
                        }

                        spec.FilterPathSpecs.Add( new ConvolutionFilterPathSpec {
                            ImpulseResponse = pcmbuf,
                            WeightedInputChannels = {
                                Tuple.Create<int,double>( 0, 1.0 ),
                            },
                            WeightedOutputChannels = {
                                Tuple.Create<int,double>( 0, 1.0 ),
                            },
                        } );

                        return spec;
                    }

                    // Every other format is decoded through MediaDecoderStream and converted to
                    // float samples. Each channel becomes its own path, mapping channel N to
                    // channel N at weight 1.0, with that channel's samples as the impulse
                    // response.
                    using( var msf = new Zalsabex.Media.StreamMediaFile( stream, 32768 ) ) {
                        using( var asi = AudioStreamUtil.ToFloatStream( new MediaDecoderStream( env, fn, msf ) ) ) {
                            var channels = asi.Format.Channels;

                            var spec = new ConvolutionFilterSpec {
                                FilterSampleRate = asi.Format.SampleRate,
                                InputChannels = channels,
                                OutputChannels = channels,
                                OutputChannelLayout = asi.Format.ChannelLayout,
                                IsStandaloneFile = true,
                            };

                            // The declared length must be present: a null DurationSamples makes
                            // this cast throw, and the catch turns that into a null spec.
                            var expected_frames = (long)asi.DurationSamples!;
                            var channel_samples = new List<double>[channels];

                            // Paths start with empty responses and are filled after decoding, so
                            // path index cc always equals channel cc.
                            for( int cc = 0; cc < channels; ++cc ) {
                                channel_samples[cc] = new List<double>();
                                spec.FilterPathSpecs.Add( new ConvolutionFilterPathSpec {
                                    ImpulseResponse = Array.Empty<double>(),
                                    WeightedInputChannels = {
                                        Tuple.Create<int,double>( cc, 1.0 ),
                                    },
                                    WeightedOutputChannels = {
                                        Tuple.Create<int,double>( cc, 1.0 ),
                                    },
                                } );
                            }

                            int fsamp = 0;
                            var abuf = new AudioBuffer( env );
                            while(true) {
                                // Requests up to SampleRate frames, about one second, per call
                                // until a read returns 0. Decoding past the declared frame count
                                // aborts the file.
                                var nread = asi.Read( abuf, asi.Format.SampleRate );
                                if( nread == 0 )
                                    break;
                                for( int ii = 0; ii < nread; ++ii ) {
                                    if( fsamp >= expected_frames )
                                        throw new InvalidDataException( $"decoded more than the declared {expected_frames} frames" );
                                    for( int cc = 0; cc < channels; ++cc ) {
                                        // The float buffer is interleaved by frame: with 2
                                        // channels, frame 3 of channel 1 is at index 3*2+1 = 7.
                                        channel_samples[cc].Add( abuf.FloatBuffer[ii*channels+cc] );
                                    }
                                    fsamp++;
                                }
                            }

                            for( int cc = 0; cc < channels; ++cc ) {
                                spec.FilterPathSpecs[cc].ImpulseResponse = channel_samples[cc].ToArray();
                            }

                            return spec;
                        }
                    }
                } catch( Exception ex ) {
                    Log.WriteWarning( "[convolution/parser] failed to parse media file {0}: {1}", fn, ex );
                    return null;
                }
            };

            // Parses a text .cfg that builds one filter from paths borrowing impulse responses out
            // of wav_specs, so it must run after the audio pass. Errors go straight into the
            // shared result with the cfg path and line. The function returns null on any error or
            // exception, and the caller then adds failed_to_parse_cfg_file as well.
            Func<string,string,Stream,ConvolutionFilterSpec?> read_cfg = ( string entry_dirname, string entry_filename, Stream stream ) =>
            {
                var entry_fn = Path.Combine( entry_dirname, entry_filename );

                try {
                    // lineno counts every physical line for error reports. numlines counts only
                    // non-empty lines and decides which part of the format a line belongs to.
                    int lineno = 0;
                    int numlines = 0;
                    var cfg_spec = new ConvolutionFilterSpec();
                    int ninputchannels = 0;
                    int noutputchannels = 0;
                    uint lnlayout = 0;
                    // Set by any error. Scanning continues so that all errors in the file are
                    // reported, but no further paths are added and the file yields null.
                    bool dirty = false;
                    bool header_read = false;
                    bool inputdelays_read = false;
                    bool outputdelays_read = false;
                    // Carry the audio spec and the path index chosen in a group's first two lines
                    // to its fourth line, where the path is built.
                    ConvolutionFilterSpec? have_spec = null;
                    int have_spec_idx = 0;
                    var wclist_in = new List<Tuple<int,double>>();
                    var wclist_out = new List<Tuple<int,double>>();

                    // Parses tokens of the form [-]channel.weight, where the digits after the dot
                    // are the weight's fraction. So 2.5 means channel 2 at 0.5, and -1.25 means
                    // channel 1 at -0.25. A bare channel without a dot is rejected. Returns false
                    // at the first malformed token, after earlier tokens have already been added.
                    Func<string,List<Tuple<int,double>>,bool> parse_weighted_channels = ( line, list ) =>
                    {
                        var wchunks = line.Split( _whitespace, StringSplitOptions.RemoveEmptyEntries );
                        foreach( var single_weighted_channel in wchunks ) {
                            var weighted_channel = single_weighted_channel;

                            bool neg = false;
                            if( weighted_channel.StartsWith( '-' ) ) {
                                neg = true;
                                weighted_channel = weighted_channel.Substring( 1 );
                            }

                            var dot = weighted_channel.IndexOf( '.' );
                            if( dot == -1 )
                                return false;

                            var s_channel = weighted_channel.Substring( 0, dot );
                            // Prefixing "0" turns the text from the dot onward into a fraction:
                            // "3.0" becomes weight 0, which then becomes 1.0.
                            var s_weight = "0" + weighted_channel.AsSpan( dot ).ToString();

                            int channel;
                            if( !int.TryParse( s_channel, NumberStyles.Number, CultureInfo.InvariantCulture, out channel ) )
                                return false;

                            double weight;
                            if( !double.TryParse( s_weight, NumberStyles.Number, CultureInfo.InvariantCulture, out weight ) )
                                return false;

                            if( weight == 0.0 ) // -0 -> 1.0
                                weight = 1.0;
                            if( neg )
                                weight = -weight;

                            list.Add( Tuple.Create( channel, weight ) );
                        }

                        return true;
                    };

                    var sr = new StreamReader( stream );
                    while(true) {
                        var line = sr.ReadLine();
                        if( line == null )
                            break;

                        // Lines are trimmed before the blank check, so whitespace-only lines are
                        // skipped but still counted in lineno.
                        line = line.Trim();
                        lineno++;

                        if( line == "" )
                            continue;

                        if( numlines == 0 ) {
                            var str_header = line.Split( _whitespace, StringSplitOptions.RemoveEmptyEntries );

                            // A field count other than four marks the file dirty, but parsing
                            // continues with the first four fields. Fewer than four makes the
                            // indexing below throw, which the catch logs and turns into null.
                            if( str_header.Length != 4 ) {
                                ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_first_line_invalid", line ) );
                                dirty = true;
                            }

                            // The rate and channel counts are decimal, and the layout is
                            // hexadecimal and cast directly to StreamChannelLayout. Failure here
                            // is fatal because every later line depends on the channel counts.
                            if( !int.TryParse( str_header[0], NumberStyles.Number, CultureInfo.InvariantCulture, out int sample_rate ) ||
                                !int.TryParse( str_header[1], NumberStyles.Number, CultureInfo.InvariantCulture, out ninputchannels ) ||
                                !int.TryParse( str_header[2], NumberStyles.Number, CultureInfo.InvariantCulture, out noutputchannels ) ||
                                !uint.TryParse( str_header[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lnlayout ) ) {
                                ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_first_line_invalid", line ) );
                                dirty = true;
                                return null;
                            }

                            header_read = true;

                            cfg_spec.FilterSampleRate = sample_rate;
                            cfg_spec.InputChannels = ninputchannels;
                            cfg_spec.OutputChannels = noutputchannels;
                            cfg_spec.OutputChannelLayout = ( StreamChannelLayout )lnlayout;
                        } else if( numlines == 1 ) {
                            // Delays are whole numbers stored as doubles, one per input channel
                            // and placed by position. With too few tokens the count error is
                            // recorded and the remaining channels keep delay 0. With too many
                            // tokens the indexing throws into the catch.
                            var input_delays = new double[ninputchannels];

                            var str_input_delays = line.Split( _whitespace, StringSplitOptions.RemoveEmptyEntries );
                            if( str_input_delays.Length != ninputchannels ) {
                                ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_input_delay_count" ) );
                                dirty = true;
                            }
                            for( int ii = 0; ii < str_input_delays.Length; ++ii ) {
                                if( int.TryParse( str_input_delays[ii], NumberStyles.Number, CultureInfo.InvariantCulture, out int tmp ) ) {
                                    input_delays[ii] = tmp;
                                } else {
                                    ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_input_delay_value" ) );
                                    dirty = true;
                                }
                            }

                            inputdelays_read = true;
                            cfg_spec.InputDelays = input_delays;
                        } else if( numlines == 2 ) {
                            // Output delays follow the same rules, one per output channel.
                            var output_delays = new double[noutputchannels];

                            var str_output_delays = line.Split( _whitespace, StringSplitOptions.RemoveEmptyEntries );
                            if( str_output_delays.Length != noutputchannels ) {
                                ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_output_delay_count" ) );
                                dirty = true;
                            }

                            outputdelays_read = true;

                            for( int ii = 0; ii < str_output_delays.Length; ++ii ) {
                                if( int.TryParse( str_output_delays[ii], NumberStyles.Number, CultureInfo.InvariantCulture, out int tmp ) ) {
                                    output_delays[ii] = tmp;
                                } else {
                                    ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_output_delay_value", line ) );
                                    dirty = true;
                                }
                            }

                            cfg_spec.OutputDelays = output_delays;
                        } else {
                            // After the three header lines, each filter path takes four lines:
                            // audio file name, channel index, input weights and output weights.
                            // For example, the eighth non-empty line has numlines 7, so (7 - 3) %
                            // 4 is 0, and it names the audio file of the second group.
                            var mod = ( numlines - 3 ) % 4;
                            switch( mod ) { // 0/1/2/3
                                case 0: {
                                    // The name is resolved against the cfg's directory with a
                                    // forward slash and lower-cased to match the wav_specs keys. A
                                    // cfg at kits/a.cfg that names Hall.WAV looks for
                                    // kits/hall.wav.
                                    var zzzfilename = (entry_dirname == "" ? line : (entry_dirname + "/" + line)).ToLowerInvariant();
                                    // A missing file ends the cfg at once, because the rest of the
                                    // group depends on have_spec. The lookup and every known key
                                    // are logged first.
                                    if( !wav_specs.TryGetValue( zzzfilename, out have_spec ) ) {
                                        Log.WriteInfo( "looked for " + zzzfilename );
                                        foreach( var zz in wav_specs ) {
                                            Log.WriteInfo( "have " + zz.Key );
                                        }

                                        ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_ir_file_not_found", line ) );
                                        dirty = true;
                                        return null;
                                    }

                                    wclist_in.Clear();
                                    wclist_out.Clear();
                                } break;
                                case 1: {
                                    // Selects which path of the referenced spec supplies the
                                    // impulse response. For decoded files path N holds channel N,
                                    // so the index must be below that spec's OutputChannels. A bad
                                    // index only marks the file dirty, and the dirty check on the
                                    // fourth line keeps it from ever being used.
                                    if( int.TryParse( line, NumberStyles.Number, CultureInfo.InvariantCulture, out have_spec_idx ) &&
                                        have_spec_idx < have_spec!.OutputChannels
                                    ) {
                                        // okay
                                    } else {
                                        ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_filter_channel", line ) );
                                        dirty = true;
                                    }
                                } break;
                                case 2: {
                                    if( !parse_weighted_channels( line, wclist_in ) ) {
                                        ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_input_channel_weights", line ) );
                                        dirty = true;
                                    }
                                } break;
                                case 3: {
                                    if( !parse_weighted_channels( line, wclist_out ) ) {
                                        ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, lineno, "cfg_invalid_output_channel_weights", line ) );
                                        dirty = true;
                                    }

                                    // A path is added only while the file is still clean. The
                                    // weight lists are copied because the same two lists are
                                    // cleared and refilled for the next group.
                                    if( !dirty ) {
                                        cfg_spec.FilterPathSpecs.Add( new ConvolutionFilterPathSpec {
                                            ImpulseResponse = have_spec!.FilterPathSpecs[have_spec_idx].ImpulseResponse,
                                            WeightedInputChannels = wclist_in.ToList(),
                                            WeightedOutputChannels = wclist_out.ToList(),
                                        } );
                                    }
                                } break;
                            }
                        }

                        numlines++;
                    }

                    // A file with fewer than three non-empty lines, including an empty file, never
                    // completes the header and is rejected here.
                    if( !header_read || !inputdelays_read || !outputdelays_read ) {
                        ret.Errors.Add( new ConvolutionFilterParseError( entry_fn, "cfg_invalid_header_section" ) );
                        dirty = true;
                        return null;
                    }

                    if( dirty )
                        return null;

                    return cfg_spec;
                } catch( Exception ex ) {
                    Log.WriteWarning( "[convolution/parser] failed to parse cfg file {0}: {1}", entry_fn, ex );
                    return null;
                }
            };

            if( ext == ".zip" ) {
                using( var zf = new ZipFile( new MemoryStream( data ) ) ) {
                    // Both passes skip directories, any entry whose path contains __MACOSX, and
                    // names that start with a dot.
                    Predicate<ZipEntry> zipentry_invalid = ( ZipEntry entry ) =>
                    {
                        if( !entry.IsFile )
                            return true;
                        if( entry.Name.Contains( "__MACOSX" ) )
                            return true;
                        if( LongPath.GetFileName( entry.Name ).StartsWith( '.' ) )
                            return true;
                        return false;
                    };

                    foreach( ZipEntry ee in zf ) {
                        if( zipentry_invalid( ee ) )
                            continue;

                        var entry_ext = LongPath.GetExtension( ee.Name ).ToLowerInvariant();
                        if( entry_ext != ".wav" && entry_ext != ".flac" && entry_ext != ".aiff" && entry_ext != ".pcm" && entry_ext != ".dbl" && entry_ext != ".m4a" )
                            continue;

                        var entry_basefn = LongPath.GetFileName( ee.Name );

                        var entry_dirname = LongPath.GetDirectoryName( ee.Name );
                        var entry_fn = Path.Combine( entry_dirname, entry_basefn );

                        // The entry is copied into a seekable buffer and rewound, because the
                        // raw-sample path uses stream.Length and reading must start at the first
                        // byte.
                        using( var ms = new ByteBufferStream() ) {
                            using( var i = zf.GetInputStream( ee ) ) {
                                i.CopyTo( ms );
                                ms.Position = 0;

                                // The base name supplies the extension check, the decoder's
                                // location and the log text.
                                var spec = read_wav_or_flac( entry_basefn, ms );
                                if( spec != null ) {
                                    wav_specs[ee.Name.ToLowerInvariant()] = spec;
                                } else {
                                    ret.Errors.Add( new ConvolutionFilterParseError( Path.Combine( entry_fn, ee.Name ), "failed_to_parse_audio_file" ) );
                                }
                            }
                        }
                    }

                    // Second pass over the same archive, run only after every audio entry is in
                    // wav_specs so that cfg lines can resolve.
                    foreach( ZipEntry entry in zf ) {
                        if( zipentry_invalid( entry ) )
                            continue;

                        var entry_ext = LongPath.GetExtension( entry.Name ).ToLowerInvariant();
                        if( entry_ext != ".cfg")
                            continue;

                        var entry_basefn = Path.GetFileName( entry.Name );
                        var entry_dirname = Path.GetDirectoryName( entry.Name );
                        var entry_fn = Path.Combine( entry_dirname, entry_basefn );

                        using( var i = zf.GetInputStream( entry ) ) {
                            var spec = read_cfg( entry_dirname, entry_basefn, i );
                            if( spec != null ) {
                                // A cfg that parsed cleanly but defined no filter paths gets its
                                // own error and is left out of cfg_specs.
                                if( spec.FilterPathSpecs.Count == 0 ) {
                                    ret.Errors.Add( new ConvolutionFilterParseError( Path.Combine( entry_fn, entry.Name ), "filter_spec_must_have_at_least_one_path_spec" ) );
                                    continue;
                                }
                                cfg_specs[entry.Name.ToLowerInvariant()] = spec;
                            } else {
                                ret.Errors.Add( new ConvolutionFilterParseError( Path.Combine( entry_fn, entry.Name ), "failed_to_parse_cfg_file" ) );
                            }
                        }
                    }

                    // If any cfg parsed, the audio specs serve only as impulse-response sources
                    // and are not returned. Otherwise each audio file becomes its own filter.
                    if( cfg_specs.Count > 0 ) {
                        foreach( var vv in cfg_specs.Values ) {
                            ret.Specs.Add( vv );
                        }
                    } else if( wav_specs.Count > 0 ) {
                        foreach( var vv in wav_specs.Values ) {
                            ret.Specs.Add( vv );
                        }
                    } else {
                        ret.Errors.Add( new ConvolutionFilterParseError( filename, "no_specs_found" ) );
                    }
                }
            } else if( ext == ".wav" || ext == ".flac" || ext == ".aiff" || ext == ".m4a" ) {
                var spec = read_wav_or_flac( filename, new MemoryStream( data ) );
                if( spec == null ) {
                    ret.Errors.Add( new ConvolutionFilterParseError( filename, "failed_to_parse_audio_file" ) );
                } else {
                    ret.Specs.Add( spec );
                }
            } else {
                 ret.Errors.Add( new ConvolutionFilterParseError( filename, "unsupported_file_format" ) );
            }
        }

        // Success means no errors at all, so one bad entry in an archive discards every spec.
        // Callers therefore see either specs or errors, never both.
        ret.IsSuccess = ret.Errors.Count == 0;

        if( !ret.IsSuccess )
            ret.Specs.Clear();

        return ret;
    }
}

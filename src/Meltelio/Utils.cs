//--------------------------------------------------------------------------------
//	ToHSV
//	FromHSV
//	FromHSL
//	ToHSL
//	DetectFormat
//	FitScaleSize
//	Scale
//	Crop
//	ConvertRGBToRGBA
//	ConvertRGBToBGRA
//	ConvertRGBToBGR
//	ConvertARGBToRGB
//	ConvertRGBAToBGR
//	ConvertRGBAToRGB
//	ConvertRGBAToRGBA
//	ConvertRGBAToBGRA
//	ConvertGreyscaleToRGBA
//	ConvertGreyscaleToBGRA
//	ConvertGreyscaleToRGB
//	ConvertGreyscaleToBGR
//	ComposeRGBAOnRGBA
//	ComposeRGBAOnRGB
//	ComposeRGBOnRGB
//	ComposeRGBOnRGBA
//	ComposeRGBGradientOnRGB
//	ComposeRGBGradientOnRGBA
//	ComposeGradientOnRGB
//	FlipY
//	GradientMap
//	BoxBlurRGB
//--------------------------------------------------------------------------------

namespace Meltelio
{
using System;

/// <summary>
/// Stateless static helpers for colour-space conversion, image header sniffing and pixel work on
/// raw byte buffers. The pointer-based methods check only what their bodies test explicitly, so
/// callers must pass buffers large enough for the strides, offsets and block sizes they give.
/// Methods returning a MemoryBuffer hand it to the caller, as Scale shows by calling Release on
/// intermediate buffers it no longer needs.
/// </summary>
public class Utils
{
    /// <summary>
    /// Picks which edge a ramp starts from in the gradient compose methods: FromTop and FromLeft
    /// begin with the low or start value on the first row or column, FromBottom and FromRight begin
    /// there with the high or end value and run back.
    /// </summary>
    public enum GradientDirection {
        FromLeft,
        FromRight,
        FromTop,
        FromBottom
    }

    /// <summary>
    /// Maximum accepted width or height for a scaled bitmap.
    /// </summary>
    public const int MaxScaleDimension = 16384;

    /// <summary>
    /// Size of the Zendazo raw image header in bytes.
    /// </summary>
    public const int ZendazoRawHeaderSize = 16;

    /// <summary>
    /// Converts 0..255 RGB to hue in degrees [0, 360], saturation in [0, 1] and value in [0, 1];
    /// value is the largest channel over 255 and saturation is the spread over the largest channel.
    /// </summary>
    public static void ToHSV(byte r_, byte g_, byte b_, out double hue, out double saturation, out double value)
    {
        double r = r_ ;
        double g = g_ ;
        double b = b_;

        // The spread between largest and smallest channel drives both saturation and hue; a zero
        // spread means a grey pixel.
        double minv = Math.Min(r, Math.Min(g, b));
        double maxv = Math.Max(r, Math.Max(g, b));
        double delta = maxv - minv;

        value = maxv / 255.0f;
        // Greys return with hue and saturation 0, which also keeps the later divisions by delta
        // and maxv from seeing zero, since black has delta 0 as well.
        if (delta == 0)
        {
        	hue = 0;
        	saturation = 0;
        	return;
        }

        // Each delta measures how far its channel sits below the maximum, offset by half the
        // spread and normalised by it, so the maximum channel gets exactly 0.5 and the others fall
        // between 0.5 and 2/3.
        double delta_r = (((maxv - r) / 6.0f) + (delta / 2.0f)) / delta;
        double delta_g = (((maxv - g) / 6.0f) + (delta / 2.0f)) / delta;
        double delta_b = (((maxv - b) / 6.0f) + (delta / 2.0f)) / delta;

        saturation = delta / maxv;

        // Hue is built in turns from the sector of the maximum channel: red starts at 0, green at
        // 1/3, blue at 2/3, shifted by the difference of the other two deltas. Example (255, 0,
        // 0): delta_g and delta_b are both 170/255, so hue is 0; (0, 255, 0) gives 1/3, which
        // becomes 120 degrees.
        if (r == maxv )
         hue = delta_b - delta_g ;
        else if ( g == maxv )
         hue = 1.0/3  + delta_r - delta_b;
        else
         hue = 2.0/3 + delta_g - delta_r;

        // The red sector goes negative when blue exceeds green; adding one turn maps such hues to
        // the top of the range, e.g. (255, 0, 255) ends near 300 degrees.
        if (hue < 0 ) hue += 1 ;
        else if (hue > 1 ) hue -= 1 ;
        hue = hue * 360 ;
    }

    /// <summary>
    /// Inverse of ToHSV: hue in degrees, saturation and value in 0..1, results as 0..255 bytes.
    /// Negative hues are raised by whole turns, and the modulo 6 folds hues of 360 or more back
    /// into the six 60-degree sectors.
    /// </summary>
    public static void FromHSV(double hue, double saturation, double value, out byte r_, out byte g_, out byte b_)
    {
    	while(hue < 0) hue += 360;
        // h_i picks the sector and f is the position inside it, e.g. hue 390 gives floor 6 % 6 = 0
        // with f 0.5.
        int h_i = Convert.ToInt32(Math.Floor(hue / 60)) % 6;

        double f = (hue / 60) - Math.Floor(hue / 60);

        value = value * 255.0;

        // p is the largest channel, q the smallest, t the one falling through the sector and v the
        // one rising through it. Convert.ToByte rounds half to even and throws OverflowException
        // if a product leaves the byte range, which inputs beyond 0..1 can cause.
        byte p = Convert.ToByte(value);
        byte q = Convert.ToByte((value * (1 - saturation)));
        byte t = Convert.ToByte((value * (1 - f * saturation)));
        byte v = Convert.ToByte((value * (1 - (1 - f) * saturation)));

        // Example hue 30, saturation 1, value 1: sector 0 with f 0.5, so p = 255, q = 0 and v =
        // 127.5 rounds to 128, giving (255, 128, 0).
        if (h_i == 0)
        {
            r_ = p;
            g_ = v;
            b_ = q;
        }
        else if (h_i == 1)
        {
            r_ = t;
            g_ = p;
            b_ = q;
        }
        else if (h_i == 2)
        {
            r_ = q;
            g_ = p;
            b_ = v;
        }
        else if (h_i == 3)
        {
            r_ = q;
            g_ = t;
            b_ = p;
        }
        else if (h_i == 4)
        {
            r_ = v;
            g_ = q;
            b_ = p;
        }
        else
        {
            r_ = p;
            g_ = q;
            b_ = t;
        }
    }

    /// <summary>
    /// Converts hue in degrees with saturation and lightness in 0..1 to 0..255 RGB. When v is not
    /// positive the three channels keep the lightness value, so lightness 0 gives black.
    /// </summary>
    public static void FromHSL(double hue, double saturation, double lightness, out byte r_, out byte g_, out byte b_) {
        while(hue < 0) hue += 360;

        double r = lightness;
        double g = lightness;
        double b = lightness;

        // v is the largest channel of the result: L * (1 + S) up to L 0.5, otherwise L + S - L *
        // S; m = 2L - v below is the smallest, so the two sit symmetrically around the lightness.
        double v = lightness <= 0.5 ? (lightness * (1.0 + saturation)) : (lightness + saturation - lightness * saturation);

        hue = hue / 360;
        if (v > 0) {
            double m = lightness + lightness - v;
            double sv = (v - m) / v;
            // hue was divided by 360 above; the modulo folds whole turns back and scaling by 6
            // gives a sextant 0..5 plus a fraction that moves one channel between m and v.
            hue = (hue % 1.0) * 6.0;
            int sextant = (int)hue;
            double fract = hue - sextant;
            double vsf = v * sv * fract;
            double mid1 = m + vsf;
            double mid2 = v - vsf;

            // Example hue 120, S 1, L 0.5: v = 1, m = 0 and hue becomes 2.0, so sextant 2 with
            // fraction 0 sets r = 0, g = 1, b = mid1 = 0, pure green.
            switch (sextant)
            {
                case 0:
                    r = v;
                    g = mid1;
                    b = m;
                    break;
                case 1:
                    r = mid2;
                    g = v;
                    b = m;
                    break;
                case 2:
                    r = m;
                    g = v;
                    b = mid1;
                    break;
                case 3:
                    r = m;
                    g = mid2;
                    b = v;
                    break;
                case 4:
                    r = mid1;
                    g = m;
                    b = v;
                    break;
                case 5:
                    r = v;
                    g = m;
                    b = mid2;
                    break;
            }
        }

        // Channels go back to bytes; Convert.ToByte rounds half to even and throws
        // OverflowException when saturation or lightness outside 0..1 push a channel out of range.
        r_ = Convert.ToByte(r * 255.0f);
        g_ = Convert.ToByte(g * 255.0f);
        b_ = Convert.ToByte(b * 255.0f);
    }

    /// <summary>
    /// Converts 0..255 RGB to hue in degrees with saturation and lightness in 0..1. All outputs
    /// start at 0, so the early returns leave black as all zeros and greys with hue and saturation
    /// 0.
    /// </summary>
    public static void ToHSL(byte r_, byte g_, byte b_, out double hue, out double saturation, out double lightness)
    {
        double r = r_ / 255.0 ;
        double g = g_ / 255.0 ;
        double b = b_ / 255.0 ;

		hue = 0 ;
		saturation = 0 ;
		lightness = 0 ;

        double v;
        double m;

        double r2;
        double g2;
        double b2;

        v = Math.Max(r, g);
        v = Math.Max(v, b);
        m = Math.Min(r, g);
        m = Math.Min(m, b);

        // Lightness is the midpoint of the largest and smallest channel; zero lightness can only
        // be black.
        lightness = (m + v) / 2.0;
        if (lightness <= 0.0)
        {
            return;
        }

        double vm = v - m;

        saturation = vm;
        {
            if (saturation > 0.0)
            {
                // The spread is divided by v + m in the darker half and by 2 - v - m in the
                // lighter half, keeping saturation within 0..1. A zero spread returns before the
                // hue step, which divides by vm.
                saturation /= (lightness <= 0.5)
                  ? (v + m) : (2.0 - v - m);
            }
            else
            {
                return;
            }
        }

        // Each of r2, g2, b2 is the channel's distance below the maximum as a fraction of the
        // spread: 0 for the maximum channel, 1 for the minimum.
        r2 = (v - r) / vm;
        g2 = (v - g) / vm;
        b2 = (v - b) / vm;

        // Hue is placed in sixths: each maximum channel owns two sixths and whether its neighbour
        // is the minimum picks the half. Example (255, 128, 0): red is maximum, green is not
        // minimum, g2 is about 0.498, so hue is 1 - 0.498, about 0.502 sixths or 30 degrees after
        // scaling.
        if (r == v)
        {
            hue = (g == m ? 5.0 + b2 : 1.0 - g2);
        }
        else if (g == v)
        {
            hue = (b == m ? 1.0 + r2 : 3.0 - b2);
        }
        else
        {
            hue = (r == m ? 3.0 + g2 : 5.0 - r2);
        }

		hue /= 6.0 ;
		hue *= 360 ;
    }

	/// <summary>
	/// Treats the whole array as the image data.
	/// </summary>
	public static ImageFormat DetectFormat(byte[] buf, out int width, out int height, out int bpp)
	{
        int data_length = buf.Length;
        return DetectFormat(buf, data_length, out width, out height, out bpp);
	}

	public static ImageFormat DetectFormat(byte[] data, int data_length, out int width, out int height, out int bpp)
    {
        unsafe
        {
            // Pins the array so the collector cannot move it while the pointer overload reads it;
            // data_length must not exceed data.Length because the pointer version relies on it.
            fixed (byte* dataptr = data)
            {
                return DetectFormat(dataptr, data_length, out width, out height, out bpp);
            }
        }
    }

    /// <summary>
    /// Tests signatures in a fixed order, PNG, the raw layout WriteZendazoRawHeader writes, GIF,
    /// TIFF, JPEG, DDS and BMP, and returns at the first match. When nothing matches, or a matched
    /// header cannot be used, the result is ImageFormat.Unknown.
    /// </summary>
    public static unsafe ImageFormat DetectFormat(byte* dataptr, int data_length, out int width, out int height, out int bpp)
    {
        // Width and height stay 0 and bpp stays -1 unless a branch sets them.
        width = height = 0;
        bpp = -1;

        // The eight bytes are the PNG signature; the 18 extra bytes cover the IHDR chunk up to its
        // colour type at offset 25.
        if (data_length >= 8 + 18
            && *(dataptr+0) == 137 && *(dataptr+1) == 80 && *(dataptr+2) == 78 && *(dataptr+3) == 71 && *(dataptr+4) == 13 && *(dataptr+5) == 10 && *(dataptr+6) == 26 && *(dataptr+7) == 10
            )
        {
           	// Width and height are big-endian fields at offsets 16 and 20; only their low two
           	// bytes, 18–19 and 22–23, are combined here.
           	width = dataptr[19] | (dataptr[18] << 8) ;
        	height = dataptr[23] | (dataptr[22] << 8) ;
        	bpp = -1 ;
        	// Bits per pixel are bit depth at offset 24 times samples for the colour type at
        	// offset 25: greyscale 1, truecolour 3, grey with alpha 2, truecolour with alpha 4,
        	// and palette reported as 8. Depth 8 with type 6 gives 32; an unlisted type leaves -1.
        	switch(dataptr[25])
        	{
        		case 0: bpp = dataptr[24] ; break ;
        		case 2: bpp = dataptr[24] * 3 ; break ;
        		case 3: bpp = 8 ; break ;
        		case 4: bpp = dataptr[24] * 2 ; break ;
        		case 6: bpp = dataptr[24] * 4 ; break ;
        	}
            return ImageFormat.Png;
        }

    	// Matches the eight signature and version bytes that WriteZendazoRawHeader writes and
    	// requires the full 16-byte header.
    	if (data_length >= ZendazoRawHeaderSize
            && *(dataptr+0) == 66 && *(dataptr+1) == 82 && *(dataptr+2) == 79 && *(dataptr+3) == 79 && *(dataptr+4) == 82 && *(dataptr+5) == 65 && *(dataptr+6) == 87 && *(dataptr+7) == 1
            )
        {
           	// Width and height are big-endian 16-bit values at offsets 8 and 10, mirroring the
           	// writer; this format is reported as 32 bits per pixel.
           	int w = (*(dataptr+8) << 8) | *(dataptr+9) ;
        	int h = (*(dataptr+10) << 8) | *(dataptr+11) ;
        	width = w ;
        	height = h ;
        	bpp = 32 ;
            return ImageFormat.BrooRaw;
        }

        // GIF signature with either version digit; the screen width and height at offsets 6–9 are
        // little-endian.
        if (data_length >= 11
            && *(dataptr+0) == 71 && *(dataptr+1) == 73 && *(dataptr+2) == 70 && *(dataptr+3) == 56
            && (*(dataptr+4) == 57 || *(dataptr+4) == 55)
            && *(dataptr+5) == 'a'
            )
        {
            width = *(dataptr+6) | (*(dataptr+7) << 8) ;
            height = *(dataptr+8) | (*(dataptr+9) << 8) ;
            // bpp is bits 4–6 of the packed byte at offset 10 plus one, e.g. 0xF7 gives (15 & 7) +
            // 1 = 8.
            bpp = ((*(dataptr+10) >> 4) & 7) + 1 ;
            return ImageFormat.Gif;
   		}

    	// Accepts both TIFF byte orders, each followed by the value 42 in that order.
    	if (data_length >= 4
            && ((*(dataptr+0) == 73 && *(dataptr+1) == 73 && *(dataptr+2) == 42 && *(dataptr+3) == 0)
                || (*(dataptr+0) == 77 && *(dataptr+1) == 77 && *(dataptr+2) == 0 && *(dataptr+3) == 42)
                )
            )
      	{
            // A return of 1 from the header parse makes the result Unknown; any other return is
            // reported as 32-bit TIFF with the dimensions that call produced.
            int err = TiffDecoder.DecodeHeader(dataptr, data_length, out width, out height) ;
            if (err == 1)
              return ImageFormat.Unknown ;
            bpp = 32 ;
            return ImageFormat.Tiff;
		}

    	// After the two-byte start-of-image marker, walks marker segments until a start-of-frame
    	// header gives the size.
    	if (data_length > 6
            && *(dataptr+0) == 255 && *(dataptr+1) == 216
            )
        {
            int dlen = data_length;
            int cur = 2 ;
            // Every segment must begin with 0xFF; any other byte at a segment boundary ends the
            // scan as Unknown.
            while (cur + 1 < dlen)
            {
                if (*(dataptr+cur) != 255)
                    return ImageFormat.Unknown;
                // Extra 0xFF fill bytes before a marker code are skipped, with the bound rechecked
                // so a buffer ending in fill bytes returns Unknown.
                while(cur + 1 < dlen && *(dataptr+cur+1) == 255)
                    cur++ ;
                if (cur + 1 >= dlen)
                    return ImageFormat.Unknown;
            	int marker = *(dataptr+cur+1) ;
            	// Markers 1 and 208–215 stand alone without a length, so only their two bytes are
            	// skipped; meeting start-of-image, end-of-image or start-of-scan (216, 217, 218)
            	// before a frame header means no size can be found.
            	if (marker == 1 || (marker >= 208 && marker <= 215))
              		cur += 2 ;
            	else if (marker == 216 || marker == 217 || marker == 218)
              		return ImageFormat.Unknown;
            	else
            	{
              		if (cur + 3 >= dlen)
                		return ImageFormat.Unknown;
              		// The big-endian length counts its own two bytes but not the marker, so the
              		// next segment starts at cur + 2 + len; a segment at 2 with length 16 moves
              		// cur to 20. Lengths under 2 are rejected so the walk always moves forward.
              		int len = (*(dataptr+cur+2) << 8) | *(dataptr+cur+3) ;
              		if (len < 2)
                		return ImageFormat.Unknown;
              		// These start-of-frame markers hold precision at +4, height at +5, width at +7
              		// and the component count at +9; the length and bounds test keeps all of them
              		// inside the buffer.
              		if (marker == 192 || marker == 193 || marker == 194 || marker == 201 || marker == 202)
              		{
                		if (len < 8 || cur+9 >= dlen)
                  			return ImageFormat.Unknown;
                		height = (*(dataptr+cur+5) << 8) | *(dataptr+cur+6) ;
                		width = (*(dataptr+cur+7) << 8) | *(dataptr+cur+8) ;
                		// Reports 8 bits per component, e.g. 3 components give 24.
                		bpp = *(dataptr+cur+9) * 8 ;
                    	return ImageFormat.Jpeg;
              		}
              		else
                		  cur += 2 + len;
                }
            }

            // Reached when the walk runs off the end without a frame header.
            return ImageFormat.Unknown;
        }

      	// DDS magic followed by a little-endian header size of 124; more than 86 bytes are needed
      	// for the fields read below.
      	if (data_length > 86
      	    && *(dataptr+0) == 68 && *(dataptr+1) == 68 && *(dataptr+2) == 83 && *(dataptr+3) == 32
      	    && *(dataptr+4) == 124 && *(dataptr+5) == 0 && *(dataptr+6) == 0 && *(dataptr+7) == 0
      	    )
      	{
        	// Height and width are little-endian 32-bit values at offsets 12 and 16.
        	height = (*(dataptr+15) << 24) | (*(dataptr+14) << 16) | (*(dataptr+13) << 8) | *(dataptr+12) ;
        	width = (*(dataptr+19) << 24) | (*(dataptr+18) << 16) | (*(dataptr+17) << 8) | *(dataptr+16) ;

        	//	compressed format
        	if (*(dataptr+84) == 'D' && *(dataptr+85) == 'X' && *(dataptr+86) == 'T')
        	{
        		// Byte 87 holds the digit after the tag and is read only when present; digits 1 to
        		// 5 map to Dxt1–Dxt5, each with bpp 4, and any other digit gives Unknown.
        		if (data_length <= 87)
                    return ImageFormat.Unknown;
        		char format = (char)(*(dataptr+87)) ;
        		if (format == '1')
        		{
        			bpp = 4 ;
                    return ImageFormat.Dxt1;
        		}
        		if (format == '2')
        		{
        			bpp = 4 ;
                    return ImageFormat.Dxt2;
        		}
                if (format == '3')
        		{
        			bpp = 4 ;
                    return ImageFormat.Dxt3;
        		}
        		if (format == '4')
        		{
        			bpp = 4 ;
                    return ImageFormat.Dxt4;
        		}
        		if (format == '5')
        		{
        			bpp = 4 ;
                    return ImageFormat.Dxt5;
        		}
                return ImageFormat.Unknown;
        	}

        	//	uncompressed format
        	if (*(dataptr+80) == 0x1)	//	alpha channel
        	{
                // Each uncompressed flag value tested here returns Unknown; any other value falls
                // through to the BMP test, which cannot match this header's first byte, so the
                // call ends in Unknown as well.
                return ImageFormat.Unknown;
			}
			if (*(dataptr+80) == 0x20)	//	alpha channel
			{
                return ImageFormat.Unknown;
			}
			if (*(dataptr+80) == 0x40)	//	RGB
			{
                return ImageFormat.Unknown;
			}
			if (*(dataptr+80) == 0x0)	//	alpha channel
			{
                return ImageFormat.Unknown;
			}
		}


    	// The BMP file header is 14 bytes; the little-endian 32-bit size at 14–17 of the following
    	// info header tells which layout comes next.
    	if (data_length > 18
    	    && *(dataptr+0) == 66 && *(dataptr+1) == 77
            )
      	{
        	int size = (*(dataptr+17) << 24) | (*(dataptr+16) << 16) | (*(dataptr+15) << 8) | *(dataptr+14) ;
        	// Size 12 is the core header, with 16-bit width and height at 18–21 and the bit count
        	// at 24–25.
        	if (size == 12)
        	{
          		if (data_length <= 26)
                {
                    return ImageFormat.Unknown;
                }
          		width = (short)((*(dataptr+19) << 8) | *(dataptr+18)) ;
          		height = (short)((*(dataptr+21) << 8) | *(dataptr+20)) ;
          		// Negative heights mark top-down rows and are made positive; the short casts let a
          		// 16-bit height carry its sign.
          		if (height < 0) height = -height ;
          		bpp = (short)((*(dataptr+25) << 8) | *(dataptr+24)) ;
                return ImageFormat.Bmp;
        	}
        	else
        	{
          		if (data_length <= 54)
          		{
            		return ImageFormat.Unknown;
          		}
          		// Larger info headers use signed 32-bit width and height at 18–25 and a 16-bit bit
          		// count at 28–29.
          		width = (*(dataptr+21) << 24) | (*(dataptr+20) << 16) | (*(dataptr+19) << 8) | *(dataptr+18) ;
          		height = (*(dataptr+25) << 24) | (*(dataptr+24) << 16) | (*(dataptr+23) << 8) | *(dataptr+22) ;
          		if (height < 0) height = -height ;
          		bpp = (*(dataptr+29) << 8) | *(dataptr+28) ;
                return ImageFormat.Bmp;
        	}
      	}

        return ImageFormat.Unknown;
    }

	/// <summary>
	/// Fits w x h into max_w x max_h keeping the aspect ratio by pinning the longer side to its
	/// limit. Example 400 x 200 into 100 x 100 gives 100 x 50, 200 x 400 gives 50 x 100, and a
	/// square takes the else branch and gets max_h x max_h.
	/// </summary>
	public static void FitScaleSize(int w, int h, int max_w, int max_h, out int scale_w, out int scale_h)
	{
		scale_w = max_w ;
		scale_h = max_h ;
		if(w > h)
		{
			scale_h = max_w * h / w ;
		}
		else
		{
			scale_w = max_h * w / h ;
		}

		// Clamps each side to at least one pixel, so 1000 x 1 into 100 x 100 yields 100 x 1
		// instead of 100 x 0.
		scale_w = Math.Max(1, scale_w) ;
		scale_h = Math.Max(1, scale_h) ;
	}

    /// <summary>
    /// Scale an RGBA byte buffer into an existing destination buffer.
    /// </summary>
    /// <param name="src">Pointer to the source bitmap data.</param>
    /// <param name="stride">Source row stride in bytes.</param>
    /// <param name="src_w">Source width in pixels.</param>
    /// <param name="src_h">Source height in pixels.</param>
    /// <param name="dest">Pointer to the destination bitmap data.</param>
    /// <param name="dest_w">Destination width in pixels.</param>
    /// <param name="dest_h">Destination height in pixels.</param>
    /// <param name="channels">Number of channels per pixel.</param>
    unsafe public static void ScaleInto(IntPtr src, int stride, int src_w, int src_h, IntPtr dest, int dest_w, int dest_h, int channels)
    {
        // Validates the destination before the native call so it never receives a zero, negative
        // or oversized target.
        CheckScaleDestination(dest_w, dest_h);

        // A non-zero return from the native scaler becomes an exception carrying the code.
        int ret = NativeUtils.scale(src, stride, src_w, src_h, dest, dest_w, dest_h, channels);
        if (ret != 0) {
            throw new Exception("scale failed: rc=" + ret);
        }
    }

    /// <summary>
    /// Allows 1 to MaxScaleDimension inclusive on each destination axis; the source size is not
    /// checked here.
    /// </summary>
    static void CheckScaleDestination(int dest_w, int dest_h)
    {
        if (dest_w < 1) throw new ArgumentOutOfRangeException(nameof(dest_w), dest_w, "scale destination width must be at least 1");
        if (dest_h < 1) throw new ArgumentOutOfRangeException(nameof(dest_h), dest_h, "scale destination height must be at least 1");
        if (dest_w > MaxScaleDimension) throw new ArgumentOutOfRangeException(nameof(dest_w), dest_w, "scale destination width must be at most " + MaxScaleDimension);
        if (dest_h > MaxScaleDimension) throw new ArgumentOutOfRangeException(nameof(dest_h), dest_h, "scale destination height must be at most " + MaxScaleDimension);
    }

    /// <summary>
    /// Returns a new packed buffer of dest_w x dest_h pixels with the source's channel count,
    /// always scaled by the native routine at four channels.
    /// </summary>
    unsafe public static MemoryBuffer Scale(byte* srcbmp, int stride, int src_w, int src_h, int dest_w, int dest_h, int channels)
    {
    	// Only 3 and 4 channels are accepted, checked before any allocation.
    	if (channels != 3 && channels != 4)
    		throw new ArgumentException("invalid channels") ;

        CheckScaleDestination(dest_w, dest_h);

        MemoryBuffer? src_buf = null;
    	// Three-channel input is first widened to a packed RGBA copy with opaque alpha, so the
    	// pointer and the stride passed on refer to that copy, src_w * 4 bytes per row.
    	if (channels == 3)
    	{
    		src_buf = Utils.ConvertRGBToRGBA(srcbmp, stride, src_w, src_h);
    		srcbmp = src_buf.Data;
    	}
        // The scaled result is packed RGBA at this point, dest_w * dest_h * 4 bytes.
        MemoryBuffer dest_buf = new MemoryBuffer(dest_w * dest_h * 4);
        byte* destbmp = dest_buf.Data;
        // Four-channel input keeps the caller's stride because its rows are read in place.
        int ret = Meltelio.NativeUtils.scale((IntPtr)srcbmp, channels == 3 ? src_w * 4 : stride, src_w, src_h, (IntPtr)destbmp, dest_w, dest_h, 4);
        if (ret != 0) {
            throw new Exception("scale failed: rc=" + ret);
        }
    	// The RGBA result is narrowed back through the premultiplying path; with alpha 255 that
    	// path returns each channel unchanged, since c * 255 * 257 + 257 = c * 65536 - c + 257 and
    	// shifting by 16 gives c for every c in 0..255. Intermediates are released and the new
    	// buffer replaces dest_buf.
    	if (channels == 3)
    	{
    	    if (src_buf is not null) src_buf.Release();
        	MemoryBuffer dest_buf2 = Utils.ConvertRGBAToRGB(true, dest_buf.Data, dest_w * 4, dest_w, dest_h);
        	dest_buf.Release();
        	dest_buf = dest_buf2;
    	}
    	return dest_buf;
    }

    /// <summary>
    /// Here stride is the source row length in bytes, so the bounds check compares it with (x + w)
    /// * channels. Rows of w * channels bytes are copied into a packed buffer.
    /// </summary>
    unsafe public static MemoryBuffer Crop(byte* srcbmp, int stride, int src_h, int x, int y, int w, int h, int channels)
    {
    	// Example: a 100-pixel RGBA image has stride 400; x 10 with w 20 needs (10 + 20) * 4 = 120
    	// bytes per row and passes, while y + h beyond src_h throws.
    	if ((x+w)*channels > stride || y+h > src_h)
    		throw new Exception(string.Format("invalid crop coordinates: {0},{1} {2}x{3} on image of stride{4}xheight{5}", x, y, w, h, stride, src_h)) ;
        MemoryBuffer dest_buf = new MemoryBuffer(w * h * channels);
        byte* dest = dest_buf.Data;
        byte* p = srcbmp ;
        // Reading starts at row y, byte channels * x, and after each row skips stride - w *
        // channels bytes to the same column of the next row.
        p += stride*y + channels*x ;
    	for(int j=0;j<h;j++)
    	{
    		for(int m=w*channels;m>0;m--)
    			*dest++ = *p++ ;
    		p += stride - w*channels ;
    	}
    	return dest_buf ;
    }

    /// <summary>
    /// destoffset reserves that many bytes at the front of the returned buffer, left unwritten, so
    /// a header can be placed there, as WriteZendazoRawHeader does.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBToRGBA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        // Converts strided RGB to packed RGBA with alpha 255; the buffer holds width * height * 4
        // + destoffset bytes and the pixels start after destoffset.
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
       	byte* dest = dest_buf.Data + destoffset ;
   		byte* p = bmp ;
   		for(int j=0;j<height;j++)
   		{
   			for(int i=0;i<width;i++)
   			{
   				*dest++ = *p++ ;
   				*dest++ = *p++ ;
   				*dest++ = *p++ ;
   				*dest++ = (byte)255 ;
   			}
   			// Skips row padding so each source row starts a full stride after the previous one.
   			p += stride - width*3 ;
   		}
   		return dest_buf ;
	}

    /// <summary>
    /// Packed variant with no stride: both buffers are walked as one run of width * height pixels,
    /// and rgba must have room for width * height * 4 bytes.
    /// </summary>
    unsafe public static void ConvertRGBToRGBA(byte* rgb, byte* rgba, int width, int height)
	{
   		for(int i=width*height ; i>0; i--)
    	{
    		*rgba++ = *rgb++ ;
    		*rgba++ = *rgb++ ;
    		*rgba++ = *rgb++ ;
    		*rgba++ = (byte)255 ;
    	}
	}

    /// <summary>
    /// Array form of the packed conversion; arrays shorter than width * height * 3 or * 4 bytes
    /// make indexing throw IndexOutOfRangeException.
    /// </summary>
    public static void ConvertRGBToRGBA(byte[] rgb, byte[] rgba, int width, int height)
	{
        int rgb_offset = 0 ;
        int rgba_offset = 0 ;
   		for(int i=width*height ; i>0; i--)
    	{
    		rgba[rgba_offset++] = rgb[rgb_offset++] ;
    		rgba[rgba_offset++] = rgb[rgb_offset++] ;
    		rgba[rgba_offset++] = rgb[rgb_offset++] ;
    		rgba[rgba_offset++] = (byte)255 ;
    	}
	}

    /// <summary>
    /// Reads a managed RGB array and writes through the rgba pointer, which needs width * height *
    /// 4 bytes behind it.
    /// </summary>
    unsafe public static void ConvertRGBToRGBA(byte[] rgb, byte* rgba, int width, int height)
	{
        int rgb_offset = 0 ;
   		for(int i=width*height ; i>0; i--)
    	{
    		*rgba++ = rgb[rgb_offset++] ;
    		*rgba++ = rgb[rgb_offset++] ;
    		*rgba++ = rgb[rgb_offset++] ;
    		*rgba++ = (byte)255 ;
    	}
	}

    /// <summary>
    /// Swaps the first and third bytes of each pixel and appends opaque alpha, writing packed rows
    /// after destoffset.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBToBGRA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			*dest++ = *(p+2);
    			*dest++ = *(p+1) ;
    			*dest++ = *(p+0) ;
    			*dest++ = (byte)255 ;
    			p += 3 ;
    		}
    		p += stride - width*3 ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Puts an opaque alpha byte before the three copied colour bytes, keeping their order.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBToARGB(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			*dest++ = (byte)255 ;
    			*dest++ = *(p++);
    			*dest++ = *(p++);
    			*dest++ = *(p++);
    		}
    		p += stride - width*3 ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Reverses the colour byte order of each pixel into packed three-byte rows.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBToBGR(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 3 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			*dest++ = *(p+2);
    			*dest++ = *(p+1) ;
    			*dest++ = *(p+0) ;
    			p += 3 ;
    		}
    		p += stride - width*3 ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Reverses all four bytes of each pixel, so A, R, G, B comes out as B, G, R, A.
    /// </summary>
    unsafe public static MemoryBuffer ConvertARGBToBGRA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			*dest++ = *(p+3);
    			*dest++ = *(p+2);
    			*dest++ = *(p+1) ;
    			*dest++ = *(p+0) ;
    			p += 4 ;
    		}
    		p += stride - width*4 ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Drops the leading alpha of ARGB pixels into packed RGB. With premultiply each colour is
    /// scaled by alpha / 255; otherwise colours are copied except that fully transparent pixels
    /// become black.
    /// </summary>
    unsafe public static MemoryBuffer ConvertARGBToRGB(bool premultiply, byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 3 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	if (premultiply)
    	{
    		for(int j=0;j<height;j++)
    		{
    			for(int i=0;i<width;i++)
    			{
    				// Alpha comes first and is consumed before the colours. (c * a * 257 + 257) >>
    				// 16 approximates c * a / 255: c 200 with a 128 gives 6579457 >> 16 = 100, and
    				// a 255 leaves c unchanged.
    				byte alpha = *p++ ;
    				*dest++ = (byte)(( *p++ * alpha * 257 + 257) >> 16) ;
    				*dest++ = (byte)(( *p++ * alpha * 257 + 257) >> 16) ;
    				*dest++ = (byte)(( *p++ * alpha * 257 + 257) >> 16) ;
    			}
    			p += stride - width*4 ;
    		}
    	}
    	else
    	{
    		for(int j=0;j<height;j++)
    		{
    			for(int i=0;i<width;i++)
    			{
    				// In the straight branch the zero-alpha test reads byte 0, which in ARGB order
    				// is the alpha byte.
    				if (*p == 0)
    				{
    					*dest++ = 0 ;
    					*dest++ = 0 ;
    					*dest++ = 0 ;
    					p += 4 ;
    				}
    				else
    				{
    					// Steps over the alpha byte before copying the three colours.
    					p++ ;
    					*dest++ = *p++ ;
    					*dest++ = *p++ ;
    					*dest++ = *p++ ;
    				}
    			}
    			p += stride - width*4 ;
    		}
        }
    	return dest_buf ;
	}

    /// <summary>
    /// Like ConvertARGBToRGB but with alpha in the fourth byte; the premultiplying branch reads it
    /// ahead of the colours and then steps over it.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBAToRGB(bool premultiply, byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 3 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	if (premultiply)
    	{
    		for(int j=0;j<height;j++)
    		{
    			for(int i=0;i<width;i++)
    			{
    				byte alpha = *(p+3) ;
    				*dest++ = (byte)(( *p++ * alpha * 257 + 257) >> 16) ;
    				*dest++ = (byte)(( *p++ * alpha * 257 + 257) >> 16) ;
    				*dest++ = (byte)(( *p++ * alpha * 257 + 257) >> 16) ;
    				p++ ;
    			}
    			p += stride - width*4 ;
    		}
    	}
    	else
    	{
    		for(int j=0;j<height;j++)
    		{
    			for(int i=0;i<width;i++)
    			{
    				// Fully transparent pixels are written as black whatever colour they store.
    				if (*(p+3) == 0)
    				{
    					*dest++ = 0 ;
    					*dest++ = 0 ;
    					*dest++ = 0 ;
    					p += 4 ;
    				}
    				else
    				{
    					*dest++ = *p++ ;
    					*dest++ = *p++ ;
    					*dest++ = *p++ ;
    					p++ ;
    				}
    			}
    			p += stride - width*4 ;
    		}
    	}
		return dest_buf ;
	}

    /// <summary>
    /// Same as ConvertRGBAToRGB with colour order reversed on output; the read pointer moves a
    /// whole pixel at a time and indexes the bytes inside it.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBAToBGR(bool premultiply, byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 3 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	if (premultiply)
    	{
    		for(int j=0;j<height;j++)
    		{
    			for(int i=0;i<width;i++)
    			{
    				byte alpha = *(p+3) ;
    				*dest++ = (byte)(( *(p+2) * alpha * 257 + 257) >> 16) ;
    				*dest++ = (byte)(( *(p+1) * alpha * 257 + 257) >> 16) ;
    				*dest++ = (byte)(( *(p+0) * alpha * 257 + 257) >> 16) ;
    				p += 4 ;
    			}
    			p += stride - width*4 ;
    		}
    	}
    	else
    	{
    		for(int j=0;j<height;j++)
    		{
    			for(int i=0;i<width;i++)
    			{
    				if (*(p+3) == 0)
    				{
    					*dest++ = 0 ;
    					*dest++ = 0 ;
    					*dest++ = 0 ;
    					p += 4 ;
    				}
    				else
    				{
    					*dest++ = *(p+2) ;
    					*dest++ = *(p+1) ;
    					*dest++ = *(p+0) ;
    					p += 4 ;
    				}
    			}
    			p += stride - width*4 ;
    		}
    	}
		return dest_buf ;
	}

    /// <summary>
    /// Copies RGBA pixels into a packed buffer, dropping row padding and leaving destoffset bytes
    /// free at the front.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBAToRGBA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			*dest++ = *p ;
    			*dest++ = *(p+1) ;
    			*dest++ = *(p+2) ;
    			*dest++ = *(p+3) ;
    			p += 4 ;
    		}
    		p += stride - width*4 ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Swaps the first and third bytes of each pixel, keeping alpha in place, into a packed buffer.
    /// </summary>
    unsafe public static MemoryBuffer ConvertRGBAToBGRA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			*dest++ = *(p+2) ;
    			*dest++ = *(p+1) ;
    			*dest++ = *(p+0) ;
    			*dest++ = *(p+3) ;
    			p += 4 ;
    		}
    		p += stride - width*4 ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Performs the same swap in place, keeping the source stride.
    /// </summary>
    unsafe public static void InplaceConvertRGBAToBGRA(byte* bmp, int stride, int width, int height)
	{
    	byte* dest = bmp ;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			// All four bytes are read before any is written because dest and p walk the same
    			// memory; writing byte 0 first would overwrite a value still needed.
    			byte d0 = *p++ ;
    			byte d1 = *p++ ;
    			byte d2 = *p++ ;
    			byte d3 = *p++ ;
    			*dest++ = d2 ;
    			*dest++ = d1 ;
    			*dest++ = d0 ;
    			*dest++ = d3 ;
    		}
    		// Both pointers skip the padding, leaving it untouched, so they stay equal at the
    		// start of every row.
    		p += stride - width*4 ;
    		dest += stride - width*4 ;
    	}
	}

    /// <summary>
    /// Expands one-byte grey pixels into packed RGBA, copying the grey into all three colour bytes
    /// with alpha 255.
    /// </summary>
    unsafe public static MemoryBuffer ConvertGreyscaleToRGBA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 4 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			byte g = *p++ ;
    			*dest++ = g ;
    			*dest++ = g ;
    			*dest++ = g ;
    			*dest++ = (byte)255 ;
    		}
    		// Grey rows hold one byte per pixel, so the padding is stride - width.
    		p += stride - width ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// The three colour bytes are equal, so BGRA output is byte for byte the same as RGBA and one
    /// routine serves both.
    /// </summary>
    unsafe public static MemoryBuffer ConvertGreyscaleToBGRA(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        return ConvertGreyscaleToRGBA(bmp, stride, width, height, destoffset);
	}

    unsafe public static MemoryBuffer ConvertGreyscaleToRGB(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        MemoryBuffer dest_buf = new MemoryBuffer(width * height * 3 + destoffset);
    	byte* dest = dest_buf.Data + destoffset;
    	byte* p = bmp ;
    	for(int j=0;j<height;j++)
    	{
    		for(int i=0;i<width;i++)
    		{
    			byte g = *p++ ;
    			*dest++ = g ;
    			*dest++ = g ;
    			*dest++ = g ;
    		}
    		p += stride - width ;
    	}
    	return dest_buf ;
	}

    /// <summary>
    /// Grey RGB and BGR are identical for the same reason.
    /// </summary>
    unsafe public static MemoryBuffer ConvertGreyscaleToBGR(byte* bmp, int stride, int width, int height, int destoffset = 0)
	{
        return ConvertGreyscaleToRGB(bmp, stride, width, height, destoffset);
	}

    /// <summary>
    /// Box blur of packed RGB in two separable passes, horizontal into three per-channel planes and
    /// then vertical into the result, each with a sliding running sum so cost per pixel does not
    /// grow with radius. Edge pixels repeat outward, and the result lands after destoffset in a new
    /// buffer.
    /// </summary>
    unsafe public static MemoryBuffer BoxBlurRGB(byte* pix, int stride, int w,  int h, int radius, int destoffset = 0)
    {
        if (radius < 1)
            throw new Exception("boxblur requires radius >= 1, and it was given " + radius);
        // Indices below are computed as (row * w + column) * 3, which only holds for packed rows.
        if (stride != w*3)
            throw new Exception("boxblur requires stride == w * 3") ;

        MemoryBuffer dest_buf = new MemoryBuffer(w * h * 3 + destoffset);
        int wm=w-1;
        int hm=h-1;
        // Each pass averages div = 2 * radius + 1 samples, e.g. 5 for radius 2.
        int div=radius+radius+1;
        // Scratch planes come from Base.ByteBuffer.Get and go back with Release at the end.
        Base.ByteBuffer r_idx = Base.ByteBuffer.Get(w * h);
        Base.ByteBuffer g_idx = Base.ByteBuffer.Get(w * h);
        Base.ByteBuffer b_idx = Base.ByteBuffer.Get(w * h);
        byte[] r = r_idx.Data;
        byte[] g = g_idx.Data;
        byte[] b = b_idx.Data;

        int rsum,gsum,bsum;
        // vmin holds, per column and later per row, the index of the sample entering the window
        // and vmax the one leaving it; sized to the longer side so both passes can share them.
        int[] vmin = new int[Math.Max(w,h)];
        int[] vmax = new int[Math.Max(w,h)];

        Base.ByteBuffer dv_idx = Base.ByteBuffer.Get(256 * div);
        byte[] dv = dv_idx.Data;
        // Table turning a sum into its floored average; sums never exceed 255 * div, so 256 * div
        // entries cover them.
        for (int i=0;i<256*div;i++)
            dv[i]=(byte)(i/div);

        int yw=0, yi=0;
        for (int y=0;y<h;y++)
        {
            rsum=gsum=bsum=0;
            // The first window of each row is centred on column 0 with indices clamped to 0..wm.
            // Example radius 1, row 10, 20, 30: the sum is 10 + 10 + 20 = 40, so column 0 gets
            // dv[40] = 13.
            for(int i=-radius;i<=radius;i++)
            {
                int p=(yi+Math.Min(wm,Math.Max(i,0)))*3;
                rsum+=pix[p+0];
                gsum+=pix[p+1];
                bsum+=pix[p+2];
            }
            for(int x=0;x<w;x++)
            {
                r[yi]=dv[rsum];
                g[yi]=dv[gsum];
                b[yi]=dv[bsum];

                // Entry and exit columns depend only on x, so they are computed on the first row
                // and reused.
                if(y==0)
                {
                    vmin[x]=Math.Min(x+radius+1,wm);
                    vmax[x]=Math.Max(x-radius,0);
                }
                int p1=(yw+vmin[x])*3;
                int p2=(yw+vmax[x])*3;

                // Slides the window: add the column radius + 1 to the right, drop the column
                // radius to the left, both clamped. In the example, + 30 - 10 gives 60 (average
                // 20) for column 1, then + 30 - 10 gives 80 (average 26) for column 2, where the
                // right edge repeats.
                rsum+=pix[p1]  - pix[p2];
                gsum+=pix[p1+1]- pix[p2+1];
                bsum+=pix[p1+2]- pix[p2+2];

                yi++;
            }
            yw+=w;
        }
        // Vertical pass over the horizontal results, one column at a time, stepping through the
        // planes by w.
        for (int x=0;x<w;x++)
        {
            rsum=gsum=bsum=0;
            int yp=-radius*w;
            for(int i=-radius;i<=radius;i++)
            {
                // Rows above the top clamp to row 0, so the top pixel counts radius + 1 times in
                // the first window.
                yi=Math.Max(0,yp)+x;
                rsum+=r[yi];
                gsum+=g[yi];
                bsum+=b[yi];
                yp+=w;
            }
            yi=x;
            for (int y=0;y<h;y++)
            {
                // Writes the averaged pixel at its packed position yi * 3 after destoffset.
                dest_buf.Data[yi*3+destoffset] = dv[rsum];
                dest_buf.Data[yi*3+1+destoffset] = dv[gsum];
                dest_buf.Data[yi*3+2+destoffset] = dv[bsum];
                // Entry and exit rows are stored already multiplied by w so they add directly to
                // the column index; computed for the first column and reused.
                if(x==0)
                {
                    vmin[y]=Math.Min(y+radius+1,hm)*w;
                    vmax[y]=Math.Max(y-radius,0)*w;
                }
                int p1=x+vmin[y];
                int p2=x+vmax[y];

                rsum+=r[p1]-r[p2];
                gsum+=g[p1]-g[p2];
                bsum+=b[p1]-b[p2];

                yi+=w;
            }
        }

        // Returns the scratch planes; dest_buf goes to the caller.
        r_idx.Release();
        g_idx.Release();
        b_idx.Release();
        dv_idx.Release();

    	return dest_buf ;
    }

    /// <summary>
    /// Alpha-blends an s_w x s_h block of RGBA onto RGB at (d_x, d_y). The source alpha is first
    /// scaled by alpha_multiplier. A premultiplied source adds its colour scaled by alpha_multiplier; otherwise the
    /// colour is multiplied by the alpha first. d_w and d_h are not used for clipping.
    /// </summary>
    unsafe public static void ComposeRGBAOnRGB(byte* s, int s_stride, int s_x, int s_y, int s_w, int s_h, byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, byte alpha_multiplier, bool is_src_premultiplied)
    {
    	// Both pointers start at their block corners, the source with four bytes per pixel and the
    	// destination with three.
    	byte* src = s + s_y*s_stride + s_x*4 ;
    	byte* dest = d + d_y*d_stride + d_x*3 ;
    	if (is_src_premultiplied)
    	{
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
            		// Coverage is the pixel alpha scaled by alpha_multiplier; the colour already
            		// carries its alpha, so only the multiplier is applied to it, and the
            		// destination keeps 255 - coverage of itself.
            		byte new_alpha = (byte)((src[3] * alpha_multiplier * 257 + 257) >> 16);
            		*dest = (byte)(((*src++ * alpha_multiplier * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
            		dest++ ;
            		*dest = (byte)(((*src++ * alpha_multiplier * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
            		dest++ ;
            		*dest = (byte)(((*src++ * alpha_multiplier * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
            		dest++ ;
            		src++ ;
    			}
    			src += s_stride - s_w*4 ;
    			// Each pointer advances by its stride minus the bytes of the s_w pixels just
    			// processed.
    			dest += d_stride - s_w*3 ;
    		}
    	}
    	else
    	{
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
            		// Example: colour 200, alpha 255, multiplier 128 onto 50: coverage 128, 200 *
            		// 128 / 255 gives 100 and 50 * 127 / 255 gives 24, so the result is 124.
            		byte new_alpha = (byte)((src[3] * alpha_multiplier * 257 + 257) >> 16);
            		*dest = (byte)(((*src++ * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)) );
            		dest++ ;
            		*dest = (byte)(((*src++ * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)) );
            		dest++ ;
            		*dest = (byte)(((*src++ * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)) );
            		dest++ ;
            		src++ ;
    			}
    			src += s_stride - s_w*4 ;
    			dest += d_stride - s_w*3 ;
    		}
    	}
    }

    /// <summary>
    /// Blends an RGBA block onto an RGBA destination at (d_x, d_y) and also updates the destination
    /// alpha by the over rule.
    /// </summary>
    unsafe public static void ComposeRGBAOnRGBA(byte* s, int s_stride, int s_x, int s_y, int s_w, int s_h, byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, byte alpha_multiplier, bool is_src_premultiplied)
    {
    	byte* src = s + s_y*s_stride + s_x*4 ;
    	byte* dest = d + d_y*d_stride + d_x*4 ;
    	if (is_src_premultiplied)
    	{
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
            	    byte new_alpha = (byte)((src[3] * alpha_multiplier * 257 + 257) >> 16);
            		byte dest_alpha = dest[3];
            		// New alpha is the coverage plus the old alpha times 255 - coverage over 255;
            		// coverage 128 onto alpha 255 gives 128 + 127 = 255, so an opaque destination
            		// stays opaque.
            		byte new_dest_alpha = (byte)(new_alpha + ((dest_alpha*(255 - new_alpha) * 257 + 257) >> 16));

            		*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
            		dest++ ;
            		*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
            		dest++ ;
            		*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
            		dest++ ;
            		*dest++ = new_dest_alpha ;
            		src++ ;
    			}
    			src += s_stride - s_w*4 ;
    			dest += d_stride - s_w*4 ;
    		}
    	}
    	else
    	{
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
            	    byte new_alpha = (byte)((src[3] * alpha_multiplier * 257 + 257) >> 16);
            		byte dest_alpha = dest[3];
            		byte new_dest_alpha = (byte)(new_alpha + ((dest_alpha*(255 - new_alpha) * 257 + 257) >> 16));

            		*dest = (byte)(((*src++ * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)));
            		dest++ ;
            		*dest = (byte)(((*src++ * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)));
            		dest++ ;
            		*dest = (byte)(((*src++ * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)));
            		dest++ ;
            		*dest++ = new_dest_alpha ;
            		src++ ;
    			}
    			src += s_stride - s_w*4 ;
    			dest += d_stride - s_w*4 ;
    		}
    	}
    }

    /// <summary>
    /// Writes an RGB block over RGB with every byte scaled by alpha_multiplier / 255; the old
    /// destination does not take part.
    /// </summary>
    unsafe public static void ComposeRGBOnRGB(byte* s, int s_stride, int s_x, int s_y, int s_w, int s_h, byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, byte alpha_multiplier)
    {
    	int j = 0 ;
    	byte* src = s + s_y*s_stride + s_x*3;
    	byte* dest = d + d_y*d_stride + d_x*3;
    	// s_w becomes a byte count, so the inner loop walks bytes and the row steps subtract it
    	// directly.
    	s_w *= 3 ;
    	for(;j < s_h;j++)
    	{
    		for(int i=0;i<s_w;i++)
    		{
    			*dest++ = (byte)((*src++ * alpha_multiplier * 257 + 257) >> 16) ;
    		}
    		src += s_stride - s_w ;
    		dest += d_stride - s_w ;
    	}
    }

    /// <summary>
    /// Writes an RGB block into RGBA, scaling colours by alpha_multiplier / 255 and setting alpha
    /// to 255 whatever the multiplier.
    /// </summary>
    unsafe public static void ComposeRGBOnRGBA(byte* s, int s_stride, int s_x, int s_y, int s_w, int s_h, byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, byte alpha_multiplier)
    {
    	int j = 0 ;
    	byte* src = s + s_y*s_stride + s_x*3;
    	byte* dest = d + d_y*d_stride + d_x*4;
    	for(;j < s_h;j++)
    	{
    		for(int i=0;i<s_w;i++)
    		{
    			*dest++ = (byte)((*src++ * alpha_multiplier * 257 + 257) >> 16) ;
    			*dest++ = (byte)((*src++ * alpha_multiplier * 257 + 257) >> 16) ;
    			*dest++ = (byte)((*src++ * alpha_multiplier * 257 + 257) >> 16) ;
    			*dest++ = (byte)255 ;
    		}
    		src += s_stride - s_w*3 ;
    		dest += d_stride - s_w*4 ;
    	}
    }

    /// <summary>
    /// Blends the solid colour (mult_r, mult_g, mult_b) onto RGB using a one-byte coverage read
    /// from the source block.
    /// </summary>
    unsafe public static void ComposeAOnRGB(byte* s, int s_stride, int s_x, int s_y, int s_w, int s_h, int s_increment, byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h,
 bool is_src_premultiplied, byte mult_r, byte mult_g, byte mult_b)
    {
    	// The source pointer advances s_increment bytes per pixel, so coverage can come from a
    	// one-byte mask or from one byte inside wider pixels; rows step by s_stride minus the
    	// bytes consumed.
    	byte* src = s + s_y*s_stride + s_x*s_increment;
    	byte* dest = d + d_y*d_stride + d_x*3;
    	if (is_src_premultiplied)
    	{
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
    				// The premultiplied branch adds the colour as given, treating the mult values
    				// as already scaled to the coverage.
    				byte new_alpha = *src ;
    				*dest = (byte)(mult_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(mult_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(mult_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				src += s_increment ;
    			}
    			src += s_stride - s_w*s_increment ;
    			dest += d_stride - s_w*3 ;
    		}
    	}
    	else
    	{
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
    				// The colour is scaled by the coverage; coverage 0 leaves the destination byte
    				// unchanged, since d * 255 * 257 + 257 shifted by 16 gives d.
    				byte new_alpha = *src ;
    				*dest = (byte)(((mult_r * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)) );
    				dest++ ;
    				*dest = (byte)(((mult_g * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)) );
    				dest++ ;
    				*dest = (byte)(((mult_b * new_alpha * 257 + 257) >> 16) + (((*dest*(255 - new_alpha) * 257 + 257) >> 16)) );
    				dest++ ;
    				src += s_increment ;
    			}
    			src += s_stride - s_w*s_increment ;
    			dest += d_stride - s_w*3 ;
    		}
    	}
    }

    /// <summary>
    /// Source and destination are both read as 3-byte pixels, so the start offset multiplies x
    /// by 3. The coverage ramps across the block: FromTop runs from 0 at the first row
    /// to just under 255 at the last row.
    /// </summary>
    unsafe public static void ComposeGradientOnRGB(byte* s, int s_stride, int s_x, int s_y, int s_w, int s_h,
    byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, GradientDirection dir)
    {
    	byte* src = s + s_y*s_stride + s_x*3 ;
    	byte* dest = d + d_y*d_stride + d_x*3;
  		switch(dir)
  		{
  		case GradientDirection.FromTop:
    		for(int j=0;j<s_h;j++)
    		{
    			// Coverage steps by integer division: for s_h 4 the rows get 0, 63, 127, 191.
    			// Source colour is added unscaled, so it is treated as premultiplied.
    			byte new_alpha = (byte)((j * 255)/s_h) ;
    			for(int i=0;i<s_w;i++)
    			{
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			src += s_stride - s_w*3 ;
    			dest += d_stride - s_w*3 ;
    		}
  			break;
  		case GradientDirection.FromBottom:
    		for(int j=0;j<s_h;j++)
    		{
    			// Counts down from 255 on the first row, e.g. 255, 191, 127, 63 for s_h 4.
    			byte new_alpha = (byte)(((s_h-j) * 255)/s_h) ;
    			for(int i=0;i<s_w;i++)
    			{
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			src += s_stride - s_w*3 ;
    			dest += d_stride - s_w*3 ;
    		}
  			break;
  		// The column-wise cases also walk row by row and set the coverage per column.
  		case GradientDirection.FromLeft:
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
    				// Per-column coverage rising from 0 at the left edge as i * 255 / s_w.
    				byte new_alpha = (byte)((i * 255)/s_w) ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			src += s_stride - s_w*3 ;
    			dest += d_stride - s_w*3 ;
    		}
  			break;
  		case GradientDirection.FromRight:
    		for(int j=0;j<s_h;j++)
    		{
    			for(int i=0;i<s_w;i++)
    			{
    				// Per-column coverage falling from 255 at the left edge.
    				byte new_alpha = (byte)(((s_w-i) * 255)/s_w) ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(*src++ + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			src += s_stride - s_w*3 ;
    			dest += d_stride - s_w*3 ;
    		}
  			break;
  		}
	}

  	/// <summary>
  	/// Blends a solid colour ramp onto a grad_w x grad_h RGB block at (d_x, d_y), with coverage
  	/// interpolated between start_a and end_a along the chosen direction and the colour scaled by
  	/// that coverage before adding.
  	/// </summary>
  	unsafe public static void ComposeRGBGradientOnRGB(byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, int grad_w, int grad_h,
  	  byte grad_r, byte grad_g, byte grad_b, byte start_a, byte end_a, GradientDirection dir)
    {
    	byte* dest = d + d_y*d_stride + d_x*3;
    	// fa is kept signed, so if end_a is below start_a it is negative and the coverage falls
    	// toward end_a.
    	int fa = end_a - start_a;
  		switch(dir)
  		{
  		case GradientDirection.FromTop:
    		for(int j=0;j<grad_h;j++)
    		{
    			// Example start_a 0, end_a 200, grad_h 4: the rows get 0, 50, 100, 150, so end_a
    			// itself is not reached.
    			byte new_alpha = (byte)(start_a + ((j * fa) / grad_h)) ;
    			// Row-wise ramps scale the colour once per row; the column-wise cases below
    			// recompute it per pixel.
    			byte new_r = (byte)((grad_r * new_alpha * 257 + 257) >> 16);
    			byte new_g = (byte)((grad_g * new_alpha * 257 + 257) >> 16);
    			byte new_b = (byte)((grad_b * new_alpha * 257 + 257) >> 16);
    			for(int i=0;i<grad_w;i++)
    			{
    				*dest = (byte)(new_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			dest += d_stride - grad_w*3 ;
    		}
  			break;
  		case GradientDirection.FromBottom:
    		for(int j=0;j<grad_h;j++)
    		{
    			// Runs from end_a back toward start_a: with the example values the rows get 200,
    			// 150, 100, 50.
    			byte new_alpha = (byte)(end_a - ((j * fa) / grad_h)) ;
    			byte new_r = (byte)((grad_r * new_alpha * 257 + 257) >> 16);
    			byte new_g = (byte)((grad_g * new_alpha * 257 + 257) >> 16);
    			byte new_b = (byte)((grad_b * new_alpha * 257 + 257) >> 16);
    			for(int i=0;i<grad_w;i++)
    			{
    				*dest = (byte)(new_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			dest += d_stride - grad_w*3 ;
    		}
  			break;
  		case GradientDirection.FromLeft:
    		for(int j=0;j<grad_h;j++)
    		{
    			for(int i=0;i<grad_w;i++)
    			{
    				// The same interpolation applied per column.
    				byte new_alpha = (byte)(start_a + ((i * fa) / grad_w)) ;
    				byte new_r = (byte)((grad_r * new_alpha * 257 + 257) >> 16);
    				byte new_g = (byte)((grad_g * new_alpha * 257 + 257) >> 16);
    				byte new_b = (byte)((grad_b * new_alpha * 257 + 257) >> 16);
    				*dest = (byte)(new_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			dest += d_stride - grad_w*3 ;
    		}
  			break;
  		case GradientDirection.FromRight:
    		for(int j=0;j<grad_h;j++)
    		{
    			for(int i=0;i<grad_w;i++)
    			{
    				// Per column from end_a back toward start_a.
    				byte new_alpha = (byte)(end_a - ((i * fa) / grad_w)) ;
    				byte new_r = (byte)((grad_r * new_alpha * 257 + 257) >> 16);
    				byte new_g = (byte)((grad_g * new_alpha * 257 + 257) >> 16);
    				byte new_b = (byte)((grad_b * new_alpha * 257 + 257) >> 16);
    				*dest = (byte)(new_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(new_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    			}
    			dest += d_stride - grad_w*3 ;
    		}
  			break;
  		}
	}

  	/// <summary>
  	/// RGBA version of the ramp; the destination alpha is combined by the over rule as in
  	/// ComposeRGBAOnRGBA and written as the fourth byte.
  	/// </summary>
  	unsafe public static void ComposeRGBGradientOnRGBA(byte* d, int d_stride, int d_x, int d_y, int d_w, int d_h, int grad_w, int grad_h,
  	  byte grad_r, byte grad_g, byte grad_b, byte start_a, byte end_a, GradientDirection dir)
    {
    	byte* dest = d + d_y*d_stride + d_x*4;
    	int fa = end_a - start_a;
  		switch(dir)
  		{
  		case GradientDirection.FromTop:
    		for(int j=0;j<grad_h;j++)
    		{
    			byte new_alpha = (byte)(start_a + ((j * fa) / grad_h)) ;
    			for(int i=0;i<grad_w;i++)
    			{
    				byte dest_alpha = dest[3];
    				// The new alpha is derived from the old one before the pixel's alpha byte is
    				// overwritten last.
    				byte new_dest_alpha = (byte)(new_alpha + ((dest_alpha*(255 - new_alpha) * 257 + 257) >> 16));
    			
    				*dest = (byte)(grad_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest++ = new_dest_alpha ;
    			}
    			dest += d_stride - grad_w*4 ;
    		}
  			break;
  		case GradientDirection.FromBottom:
    		for(int j=0;j<grad_h;j++)
    		{
    			byte new_alpha = (byte)(end_a - ((j * fa) / grad_h)) ;
    			for(int i=0;i<grad_w;i++)
    			{
    				byte dest_alpha = dest[3];
    				byte new_dest_alpha = (byte)(new_alpha + ((dest_alpha*(255 - new_alpha) * 257 + 257) >> 16));
    			
    				*dest = (byte)(grad_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest++ = new_dest_alpha ;
    			}
    			dest += d_stride - grad_w*4 ;
    		}
  			break;
  		case GradientDirection.FromLeft:
    		for(int j=0;j<grad_h;j++)
    		{
    			for(int i=0;i<grad_w;i++)
    			{
    				byte new_alpha = (byte)(start_a + ((i * fa) / grad_w)) ;
    				byte dest_alpha = dest[3];
    				byte new_dest_alpha = (byte)(new_alpha + ((dest_alpha*(255 - new_alpha) * 257 + 257) >> 16));
    			
    				*dest = (byte)(grad_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest++ = new_dest_alpha ;
    			}
    			dest += d_stride - grad_w*4 ;
    		}
  			break;
  		case GradientDirection.FromRight:
    		for(int j=0;j<grad_h;j++)
    		{
    			for(int i=0;i<grad_w;i++)
    			{
    				byte new_alpha = (byte)(end_a - ((i * fa) / grad_w)) ;
    				byte dest_alpha = dest[3];
    				byte new_dest_alpha = (byte)(new_alpha + ((dest_alpha*(255 - new_alpha) * 257 + 257) >> 16));
    			
    				*dest = (byte)(grad_r + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_g + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest = (byte)(grad_b + (((*dest*(255 - new_alpha) * 257 + 257) >> 16))) ;
    				dest++ ;
    				*dest++ = new_dest_alpha ;
    			}
    			dest += d_stride - grad_w*4 ;
    		}
  			break;
  		}
	}

  	/// <summary>
  	/// Recolours a block in place by luminance: tones below c2pos blend colour 1 toward colour 2,
  	/// tones at or above it blend colour 2 toward colour 3. Works on 3- or 4-byte pixels and leaves
  	/// any alpha byte as it is.
  	/// </summary>
  	unsafe public static void GradientMap(byte* d, int stride, int x, int y, int w, int h,
  		byte r1, byte g1, byte b1,
  		byte r2, byte g2, byte b2,
  		byte r3, byte g3, byte b3,
  		byte c2pos, int channels)
  	{
    	byte* dest = d + y*stride + x * channels;
  		for(int j=0;j<h;j++) {
  			for(int i=0;i<w;i++) {
  				// Three-channel pixels count as opaque; otherwise results are multiplied by the
  				// pixel's own alpha.
  				byte alpha = channels == 3 ? (byte)255 : dest[3] ;
  				// Weights 76, 150 and 28 on the three colour bytes, then divided by about 255;
  				// grey (100, 100, 100) gives 25400, which becomes 99.
  				byte grey = (byte)(((*dest*76 + dest[1]*150 + dest[2]*28) * 257 + 257) >> 16);
  				if (grey >= c2pos) {
  					byte g = (byte)(grey - c2pos) ;
  					byte c23 = (byte)(255 - c2pos) ;
  					// Position within the upper span as 0..255; c2pos 128 and grey 200 give 255 *
  					// 72 / 127 = 144, so colour 3 weighs 144 and colour 2 weighs 111.
  					byte frac2 = (byte)(255*g/c23) ;
  					// Each channel mixes the two colours by these weights, divides by 255, then
  					// scales by alpha with the same 257 approximation.
  					byte frac1 = (byte)(255-frac2);
  					*dest = (byte)(((frac1*r2 + frac2*r3) / 255 * alpha * 257 + 257) >> 16);
  					dest[1] = (byte)(((frac1*g2 + frac2*g3) / 255 * alpha * 257 + 257) >> 16);
  					dest[2] = (byte)(((frac1*b2 + frac2*b3) / 255 * alpha * 257 + 257) >> 16);
  				} else {
  					byte g = (byte)(grey) ;
  					byte c12 = (byte)(c2pos) ;
  					// In the lower span the weight is grey over c2pos; grey 99 with c2pos 128
  					// gives 197 toward colour 2 and 58 toward colour 1.
  					byte frac2 = (byte)(255*g/c12) ;
  					byte frac1 = (byte)(255-frac2);
  					*dest = (byte)(((frac1*r1 + frac2*r2) / 255 * alpha * 257 + 257) >> 16);
  					dest[1] = (byte)(((frac1*g1 + frac2*g2) / 255 * alpha * 257 + 257) >> 16);
  					dest[2] = (byte)(((frac1*b1 + frac2*b2) / 255 * alpha * 257 + 257) >> 16);
  				}
  				// Advances by the pixel size in use.
  				dest += channels ;
  			}
  			dest += stride - w*channels ;
  		}
    }

    /// <summary>
    /// Returns a copy with the row order reversed; rows are copied whole, padding included, so the
    /// result keeps the source stride.
    /// </summary>
    unsafe public static MemoryBuffer FlipY(byte* bmp, int stride, int height)
    {
    	MemoryBuffer dest_buf = new MemoryBuffer(stride * height);
    	byte* dest = dest_buf.Data ;
  		// Starts at the last row and moves up one stride after each copied row.
  		byte* src = bmp + stride*height - stride;
  		for(int i=0;i<height;i++) {
  			int j = 0 ;
  			byte* p = src ;
  			for(j=0;j<stride;j++)
  				*dest++ = *p++ ;
  			src -= stride ;
  		}
    	return dest_buf ;
    }

    /**
     * Writes the Image Format header at the destination raw pointer.
     *
     * Assumes the pointer has been allocated.
     */
    unsafe public static void WriteZendazoRawHeader(byte* dest, Bitmap bmp)
    {
        // Takes width and height from the Bitmap. The header is eight signature bytes, width and
        // height as big-endian 16-bit values, then four zero bytes, which is what DetectFormat
        // reads back; the conversion methods can reserve room for it with destoffset set to
        // ZendazoRawHeaderSize.
        WriteZendazoRawHeader(dest, bmp.Width, bmp.Height);
    }

    /**
     * Writes the Image Format header at the destination raw pointer.
     *
     * Assumes the pointer has been allocated.
     */
    unsafe public static void WriteZendazoRawHeader(byte* buf, int w, int h)
    {
        *(buf+0) = (byte)'B' ;
        *(buf+1) = (byte)'R' ;
        *(buf+2) = (byte)'O' ;
        *(buf+3) = (byte)'O' ;
        *(buf+4) = (byte)'R' ;
        *(buf+5) = (byte)'A' ;
        *(buf+6) = (byte)'W' ;
        *(buf+7) = (byte)1 ; // version
        *(buf+8) = (byte)((w >> 8) & 0xFF) ;
        *(buf+9) = (byte)(w & 0xFF) ;
        *(buf+10) = (byte)(h >> 8) ;
        *(buf+11) = (byte)(h & 0xFF) ;
        *(buf+12) = 0 ; // size
        *(buf+13) = 0 ; // size
        *(buf+14) = 0 ; // size
        *(buf+15) = 0 ; // size
    }
}

}

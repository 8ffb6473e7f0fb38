/*
 * Packs glyph rectangles into shared font textures that are split into fixed-height lines.
 * AllocateGlyph tries textures grouped under a nearby height, then a new line in any texture, then
 * a new device texture. Clear disposes every texture and drops the grouping.
 */
namespace QuameRio;

public class FontAllocationLine {
	public int Y;
	public int Width;
	public int Height;
}


public class FontTextureManager {
	Dictionary<int,List<FontTexture>> _allbyheight = new Dictionary<int,List<FontTexture>>();
	List<FontTexture> _all = new List<FontTexture>();

	public void Clear() {
		_allbyheight.Clear();
		foreach (var texture in _all) 
			texture.Dispose();
		_all.Clear();
	}

	public void AllocateGlyph(Engine e,int w,int h,out FontTexture texture, out int x, out int y) {
		// A height-12 glyph reuses the group for 12, else 11, else 10; a new group is made under
		// 12 only when none exists.
		if (!_allbyheight.TryGetValue(h,out var list) && !_allbyheight.TryGetValue(h-1,out list) && !_allbyheight.TryGetValue(h-2,out list))
			_allbyheight[h] = list = new List<FontTexture>();

		for (int i=0; i<list.Count; i++) {
			var t = list[i];
			if (t.Allocate(w,h,out x, out y)) {
				texture = t;
				return;
			}
		}

		foreach (var t in _all) {
			var line = t.NewLine(h);
			if (line!=null) {
				list.Add(t);
				if (t.Allocate(line,w,out x,out y)) {
					texture = t;
					return;
				}
			}
		}

		var tx = new FontDeviceTexture(e); 
		_all.Add(tx);
		list.Add(tx);
		texture = tx;
		tx.Allocate(tx.NewLine(h),w,out x,out y);
	}
}

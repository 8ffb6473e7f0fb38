/*
 * Holds face rectangles for an image and converts them to and from a JDictionary shaped as a
 * "faces" list of x, y, width and height entries, the JSON that CachedImage stores. FromJson
 * returns null for a null dictionary. It gives an empty Faces list when "faces" is missing, not a
 * list or empty.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Base;

namespace QuameRio
{
	public class ImageFeatures
	{
		public IList<Rectangle> Faces { get; set; }
		
		public static ImageFeatures FromJson(JDictionary jfeatures)
		{
			if(jfeatures == null)
				return null;
			
			var jfaces = jfeatures.ContainsKey("faces") ? jfeatures["faces"] as JList : null;
			var imgfeatures = new ImageFeatures();
			if(jfaces != null && jfaces.Count > 0)
			{
				var facelist = new List<Rectangle>(jfaces.Count);
				// Every list element must be a JDictionary, and each coordinate goes through
				// Convert.ToInt32 so that any numeric JSON type loads.
				foreach(JDictionary jface in jfaces)
				{
					facelist.Add(new Rectangle() {
						X 		= Convert.ToInt32(jface["x"]),
						Y 		= Convert.ToInt32(jface["y"]),
						Width 	= Convert.ToInt32(jface["width"]),
						Height 	= Convert.ToInt32(jface["height"])
					});
				}
				imgfeatures.Faces = facelist;
			}
			else
				imgfeatures.Faces = Array.Empty<Rectangle>();
			
			return imgfeatures;
		}
		
		public JDictionary ToJson()
		{
			var jroot 	= new JDictionary();
			var jfaces 	= new JList();
			jroot["faces"] = jfaces;
			
			foreach(var face in Faces)
			{
				jfaces.Add(new JDictionary {
					{"x", face.X},
					{"y", face.Y},
					{"width", face.Width},
					{"height", face.Height}
				});
			}
			
			return jroot;
		}

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var face in Faces)
                sb.AppendLine($"face:   {face}");
            return sb.ToString();
        }
	}
}

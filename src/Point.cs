using System;

namespace BaXter
{
	/// <summary>
	/// All coordinates are kept as strings and copied through without numeric parsing.
	/// </summary>
	[Serializable]
	public class Point
	{
		public String x;
		public String y;
		public String t = "0"; 
		public String w;
		public String ink_color;

		public Point(String x, String y, String w, String ink_color) // Create a Point from an IDMF Version 0 point
		{
			this.x = x;
			this.y = y;
			this.w = w;
			this.ink_color = ink_color;
		}

		public Point(String x, String y, String w, String t, String ink_color)// Create a Point from an IDMF Version 2 point
		{
			this.x = x;
			this.y = y;
			this.w = w;
			this.t = t;
			this.ink_color = ink_color;
		}

		/// <summary>
		/// v0 needs at least four comma parts and v2 five, or indexing throws. Any other version
		/// leaves every field unset.
		/// </summary>
		internal Point(String point_string, UInt32 document_version)
		{
			// Parses the point string according to the passed document version

			if (document_version == 0) // Create From IDMF Version 0
			{
				String[] split = point_string.Split(new char[]{','});
				this.x = split[0];
				this.y = split[1];
				this.w = split[2];
				this.ink_color = split[3];
			}
			else if (document_version == 2) // Create From IDMF Version 2
			{
				String[] split = point_string.Split(new char[]{','});
				this.x = split[0];
				this.y = split[1];
				this.w = split[2];
				this.t = split[3];
				this.ink_color = split[4];
			}
		}

		internal String toString(UInt32 document_version)
		{
			// Converts the point into a string based on the passed document_version
			String toRet = "";
			
			// Every value, the last included, is followed by ','. For example v0 gives "x,y,w,c,"
			// and v2 gives "x,y,w,t,c,".
			if (document_version == 0) // IDMF Version 0
			{
				toRet += x;
				toRet += ",";
				toRet += y;
				toRet += ",";
				toRet += w;
				toRet += ",";
				toRet += ink_color;
				toRet += ",";
			}
			else if (document_version == 2) // IDMF Version 2
			{
				toRet += x;
				toRet += ",";
				toRet += y;
				toRet += ",";
				toRet += w;
				toRet += ",";
				toRet += t;
				toRet += ",";
				toRet += ink_color;
				toRet += ",";
			}
			return (toRet);
		}
	}
}

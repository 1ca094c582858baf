/*
 * Holds one pen stroke as a list of points with its start time, point time unit and erased flag,
 * and converts the points to and from the semicolon-separated text that PenData compresses.
 */
using System;
using System.Collections.Generic;

namespace BaXter
{
	[Serializable]
	public class Stroke
	{
		public List<Point> points;
		public Boolean isErased;
		public DateTime startTime = DateTime.UtcNow;
		/// <summary>
		/// Stored as its integer value, so reordering the members would change the meaning of saved
		/// strokes.
		/// </summary>
		public enum pointTimeUnit : int { Nanosecond, Millisecond, Second };
		public pointTimeUnit ptu = pointTimeUnit.Millisecond;

		public Stroke(List<Point> points)
		{
			this.points = points;
		}

		internal Stroke(String stroke_string, UInt32 document_version, DateTime start_time, pointTimeUnit ptu)
		{
			this.startTime = start_time;
			this.ptu = ptu;
			this.points = new List<Point>();
			foreach (String point in stroke_string.Split(new char[] { ';' }))
			{
				// The trailing ';' leaves an empty last piece, and requiring a comma drops it.
				if (point.Contains(","))
				{
					points.Add(new Point(point, document_version));
				}
			} 
		}

		internal String toString(UInt32 document_version)
		{
			String stroke_string = "";
			foreach (Point point in this.points)
			{
				stroke_string += point.toString(document_version);
				stroke_string += ";";
			}

			return (stroke_string);
		}
	}
}

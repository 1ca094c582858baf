/*
 * Holds one stroke's zlib-compressed text together with its start time, point time unit and erased
 * flag. PenData builds these when it reads or writes the CompressedPenData array.
 */
using System;

namespace BaXter
{
	internal class CompressedStroke
	{
		internal byte[] compressed_stroke;
		internal Boolean isErased;
		internal DateTime startTime = DateTime.UtcNow;
		internal Stroke.pointTimeUnit ptu = Stroke.pointTimeUnit.Millisecond;

		internal CompressedStroke(byte[] compressed_stroke)
		{
			this.compressed_stroke = compressed_stroke;
		}

		internal CompressedStroke(byte[] compressed_stroke, DateTime start_time, Stroke.pointTimeUnit ptu, Boolean is_erased)
		{
			this.compressed_stroke = compressed_stroke;
			this.startTime = start_time;
			this.ptu = ptu;
			this.isErased = is_erased;
		}
	}
}

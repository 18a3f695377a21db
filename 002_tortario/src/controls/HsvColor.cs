/*
 * Plain holder for three doubles H, S and V, set by the constructor and changeable afterwards.
 */
namespace tortario.controls {
	public class HsvColor {
		public double H { get; set; }
		public double S { get; set; }
		public double V { get; set; }

		public HsvColor(double h, double s, double v) {
			H = h;
			S = s;
			V = v;
		}
	}
}

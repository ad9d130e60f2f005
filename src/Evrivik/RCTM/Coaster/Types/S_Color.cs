using System;
using UnityEngine;

namespace Evrivik.RCTM.Coaster.Types {
	/// <summary>
	/// A serializable structure for the color class
	/// </summary>
	[Serializable]
	public struct S_Color {
		public	float	r;
		public	float	g;
		public	float	b;
		public	float	a;
		
		public S_Color ( Color input ) {
			r	=	input.r;
			g	=	input.g;
			b	=	input.b;
			a	=	input.a;
		}

		/// <summary>
		/// Builds a new Color from the stored components on each read.
		/// </summary>
		public	Color color {
			get { return new Color ( r, g, b, a ); }
			// The setter ignores its value, so assigning a colour here leaves r, g, b and a
			// unchanged.
			set {}
		}
	}
}

/*
 * Holds a Vector3 as three public floats that can be serialized. The vector property builds a new
 * Vector3 from them.
 */
using System;
using UnityEngine;

namespace Evrivik.RCTM.Coaster.Types {

	[Serializable]
	public struct S_Vector3 {
		public	float x;
		public	float y;
		public	float z;
		
		public S_Vector3 ( Vector3 input ) {
			x	=	input.x;
			y	=	input.y;
			z	=	input.z;
		}

		public	Vector3 vector {
			get { return new Vector3 ( x, y, z ); }
			set {}
		}
	}
}

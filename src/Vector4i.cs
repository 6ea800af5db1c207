/*
 * Serializable set of four integer fields x, y, z and w, nothing more.
 */
using MELDENEX;
using System;

namespace MELDENEX {

    [Serializable]
    public class Vector4i {
        public int x;
        public int y;
        public int z;
        public int w;
    }

}

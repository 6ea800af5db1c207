/*
 * Serializable pair of integer fields x and y, with no methods.
 */
using MELDENEX;
using System;

namespace MELDENEX {

    [Serializable]
    public class Vector2i {
        public int x;
        public int y;
    }

}

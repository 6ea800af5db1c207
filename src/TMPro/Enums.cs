using UnityEngine;
using System;


namespace TMPro
{
    // Project Settings used at Text Objects creation
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect };
    /// <summary>
    /// Numbers are fixed explicitly, so reordering the members keeps their stored values.
    /// </summary>
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 };
    /// <summary>
    /// Only Overflow is numbered. The rest count up from it (Ellipsis 1 through Page 5), so
    /// inserting a member shifts every later value.
    /// </summary>
    public enum TextOverflowModes { Overflow = 0, Ellipsis, Masking, Truncate, ScrollRect, Page };

    // Font Size
    public enum TagUnits { Pixels = 0, FontUnits = 1, Percentage = 2 };

    public enum TextRenderFlags { Render = 0, DontRender = 1, GetPreferredSizes = 2 };

    public enum TMP_CharacterType { Character = 0, Sprite = 1 };

    public struct TMP_LinkInfo
    {
        public int hashCode;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;
    }


    public struct TMP_Vertex
    {
        public Vector3 position;
        public Vector2 uv;           // Used for mapping the UI texture.
        public Vector2 uv2;          // Used for mapping the Sprite Texture when using Native UI, but could be further optimized by using both UV2 and UV3 for additional geometry information.
        public Color32 color;
        public Vector3 normal;
        public Vector4 tangent;
    }


    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }


    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;      // Index of the character referencing this sprite.
        public int vertexIndex;
    }


    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }


    /// <summary>
    /// This struct holds array references. Copying it copies the references, so both copies share
    /// and edit the same vertex data.
    /// </summary>
    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Vector2[] uv0s;
        public Vector2[] uv2s;
        public Color32[] vertexColors;
        public Vector3[] normals;
        public Vector4[] tangents;

        public UIVertex[] uiVertices;
        public UIVertex[][] meshArrays;
    }
}

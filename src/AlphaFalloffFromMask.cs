/*
 * Fades a UI graphic's alpha toward the edges of the Mask it sits under. It does this by splitting
 * each mesh quad into an inner core and up to four edge strips whose outer vertices carry reduced
 * or zero alpha. ModifyVertices walks the mesh four vertices at a time, drops quads whose corners
 * all coincide, and passes the rest to HandleQuad. HandleQuad sorts the corners, measures the quad
 * in world space against the mask's world rectangle with a band of effectSize inside each edge,
 * and rebuilds quads that reach into the mask. The mask rectangle is looked up once and cached,
 * and Update re-dirties the mesh whenever the graphic moves, since the result depends on world
 * position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELDENEX
{
    public class AlphaFalloffFromMask : BaseVertexEffect
    {
        /// <summary>
        /// Width of the fade band inside each mask edge, compared directly against world-space
        /// coordinates of maskRect.
        /// </summary>
        [SerializeField]
        private RectOffset m_effectSize;

        private Rect m_maskRect;

        public RectOffset effectSize
        {
            get { return m_effectSize; }
            // Ignores null and clamps each negative side to zero by editing the given RectOffset
            // itself, then stores that same instance.
            set
            {
                if (value == null)
                    return;
                value.left = Mathf.Max(0, value.left);
                value.right = Mathf.Max(0, value.right);
                value.top = Mathf.Max(0, value.top);
                value.bottom = Mathf.Max(0, value.bottom);
                m_effectSize = value;
            }
        }

        public Rect maskRect
        {
            get
            {
                // A zero size marks the cache as empty, so the lookup runs on first use and its
                // result is reused afterwards.
                if(m_maskRect.size == Vector2.zero)
                {
                    // Takes the nearest Mask on this object or its parents; its local rect goes to
                    // world space with the corner converted as a point and the size as a vector,
                    // so both position and scale apply.
                    var mask = this.GetComponentInParent<Mask>();
                    var maskTransform = mask.rectTransform;
                    m_maskRect = maskTransform.rect;
                    m_maskRect.position = maskTransform.TransformPoint(m_maskRect.position);
                    m_maskRect.size = maskTransform.TransformVector(m_maskRect.size);
                }
                return m_maskRect;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Seeds the stored position so Update does not dirty the mesh on its first frame
            // unless the graphic has already moved.
            m_lastPosition = graphic.rectTransform.position;
        }

        private Vector3 m_lastPosition;
        /// <summary>
        /// Because the fade depends on where the quad sits in world space, any change of the
        /// graphic's position marks its vertices dirty so the mesh is rebuilt.
        /// </summary>
        private void Update()
        {
            if (graphic == null)
                return;
            if (graphic.rectTransform.position != m_lastPosition)
            {
                graphic.SetVerticesDirty();
                m_lastPosition = graphic.rectTransform.position;
            }
        }

        /// <summary>
        /// Reads verts as consecutive quads, so its count is expected to be a multiple of four; an
        /// inactive effect leaves the mesh as given. Each kept quad can grow to up to twenty
        /// vertices: a core plus one strip per edge.
        /// </summary>
        public override void ModifyVertices(List<UIVertex> verts)
        {
            if (!IsActive())
            {
                return;
            }

            // Output goes to a separate list because HandleQuad may append vertices to each piece.
            var result = new List<UIVertex>(verts.Count);

            var pieces = new List<UIVertex>(4);
            for (int i = 0; i < verts.Count; i += 4)
            {
                pieces.Clear();
                pieces.Add(verts[i]);
                pieces.Add(verts[i + 1]);
                pieces.Add(verts[i + 2]);
                pieces.Add(verts[i + 3]);
                if (IsQuadNull(pieces))
                    continue;
                HandleQuad(pieces);
                result.AddRange(pieces);
            }

            // Replaces the caller's list contents, since the caller reads the modified list.
            verts.Clear();
            verts.AddRange(result);
        }

        /// <summary>
        /// Compares exact positions, so a quad shrunk to a single point counts as empty but one
        /// collapsed to a line does not.
        /// </summary>
        private bool IsQuadNull(List<UIVertex> verts)
        {
            var pos = verts[0].position;
            return verts.TrueForAll(v => v.position == pos);
        }

        /// <summary>
        /// Returns the corners as bottom-left, top-left, top-right, bottom-right, the order
        /// HandleQuad's interpolation relies on. A corner counts as left when its x is below the
        /// largest x, and as right when above the smallest. So this expects an axis-aligned quad
        /// with width and two corners per side; e.g. (20,0),(0,0),(0,10),(20,10) come back as
        /// (0,0),(0,10),(20,10),(20,0).
        /// </summary>
        private UIVertex[] SortVertices(UIVertex[] verts)
        {
            var min = MathfX.Min(verts.ConvertAll(v => v.position));
            var max = MathfX.Max(verts.ConvertAll(v => v.position));
            var leftVerts = Array.FindAll(verts, v => v.position.x < max.x);
            var rightVerts = Array.FindAll(verts, v => v.position.x > min.x);
            // Within each side the higher y is the top corner and the lower y the bottom one.
            var ltVert = leftVerts[0].position.y > leftVerts[1].position.y ? leftVerts[0] : leftVerts[1];
            var rtVert = rightVerts[0].position.y > rightVerts[1].position.y ? rightVerts[0] : rightVerts[1];
            var lbVert = leftVerts[0].position.y < leftVerts[1].position.y ? leftVerts[0] : leftVerts[1];
            var rbVert = rightVerts[0].position.y < rightVerts[1].position.y ? rightVerts[0] : rightVerts[1];
            return new UIVertex[]
            {
                lbVert,
                ltVert,
                rtVert,
                rbVert,
            };
        }

        /// <summary>
        /// Rewrites verts in place: a quad wholly outside maskRect is left as given. Otherwise
        /// verts becomes the core quad followed by one four-vertex strip per band the quad reaches,
        /// or only the strips when a band passes the quad's far side. Measures use world positions
        /// while the vertices keep their local positions.
        /// </summary>
        private void HandleQuad(List<UIVertex> verts)
        {
            // sort
            var vertices = SortVertices(verts.ToArray());
            // to world
            var worldPositions = vertices.ConvertAll(v => graphic.rectTransform.TransformPoint(v.position));
            // bounds
            var min = MathfX.Min(worldPositions);
            var max = MathfX.Max(worldPositions);
            // Bounding box of the world corners; the following test leaves the quad unchanged when
            // the box lies fully outside maskRect.
            var size = max - min;
            // calc
            if (min.x > maskRect.xMax || max.x < maskRect.xMin || min.y > maskRect.yMax || max.y < maskRect.yMin)
                return;
            // lerp
            float lLerp = (maskRect.xMin + m_effectSize.left - min.x) / size.x;
            // Each factor is the share of the quad's width or height from its own edge to that
            // band's inner limit. E.g. mask xMin 0, left 20, quad x from 10 to 50: lLerp = (0 + 20
            // - 10) / 40 = 0.25. Zero or less means the quad does not reach that band; above one
            // means the band's inner limit lies past the quad's far side.
            float rLerp = (max.x - (maskRect.xMax - m_effectSize.right)) / size.x;
            float tLerp = (max.y - (maskRect.yMax - m_effectSize.top)) / size.y;
            float bLerp = (maskRect.yMin + m_effectSize.bottom - min.y) / size.y;

            // lines holds points on the bottom and top edges where the left and right bands end,
            // in the same corner order as vertices.
            var lines = new UIVertex[4];
            Array.Copy(vertices, lines, 4);
            lines[0] = MathfX.Lerp(vertices[0], vertices[3], lLerp);
            lines[1] = MathfX.Lerp(vertices[1], vertices[2], lLerp);
            lines[2] = MathfX.Lerp(vertices[2], vertices[1], rLerp);
            lines[3] = MathfX.Lerp(vertices[3], vertices[0], rLerp);

            // Cutting those two vertical lines at the bottom and top band limits gives the core
            // quad, the part outside every band, written into verts in the same corner order.
            verts[0] = MathfX.Lerp(lines[0], lines[1], bLerp);
            verts[1] = MathfX.Lerp(lines[1], lines[0], tLerp);
            verts[2] = MathfX.Lerp(lines[2], lines[3], tLerp);
            verts[3] = MathfX.Lerp(lines[3], lines[2], bLerp);

            // When the quad reaches no band, the core quad is the whole result and no alpha is
            // changed.
            if (lLerp < float.Epsilon && rLerp < float.Epsilon && tLerp < float.Epsilon && bLerp < float.Epsilon)
                return;
            // From here on, lines holds the outer corners of the strips and coreVerts holds the core
            // corners.
            Array.Copy(vertices, lines, 4);

            // coreVerts keeps the core corners so they can be faded and reused as the inner ends
            // of the strips.
            var coreVerts = verts.ToArray();
            // If any band passes the quad's far side, the core is dropped and only strips are
            // output.
            if (lLerp > 1 || rLerp > 1 || tLerp > 1 || bLerp > 1)
                verts.Clear();
            if(lLerp>0)
            {
                // Fraction of the band already crossed at the quad's left edge: 0 at the mask
                // edge, 1 at the band's inner limit. E.g. min.x 10, xMin 0, left 20 gives 0.5, so
                // an alpha of 255 becomes (byte)127.5 = 127.
                float lerp = (min.x - maskRect.xMin) / m_effectSize.left;
                if(lerp > 0)
                {
                    var uiVertex = vertices[0];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[0] = uiVertex;

                    uiVertex = vertices[1];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[1] = uiVertex;
                }
                else
                {
                    // The quad starts past the mask's left edge, so the outer corners move onto
                    // that edge along the bottom and top and become fully transparent.
                    float leftLerp = (maskRect.xMin - min.x) / size.x;
                    var uiVertex = MathfX.Lerp(vertices[0], vertices[3], leftLerp);
                    var color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[0] = uiVertex;

                    uiVertex = MathfX.Lerp(vertices[1], vertices[2], leftLerp);
                    color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[1] = uiVertex;
                }
                // The same fraction at the quad's right edge; below one the quad ends inside the
                // band, so the core's left corners are faded to that level instead of staying
                // opaque.
                lerp = (max.x - maskRect.xMin) / m_effectSize.left;
                if(lerp < 1)
                {
                    var uiVertex = coreVerts[0];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[0] = uiVertex;

                    uiVertex = coreVerts[1];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[1] = uiVertex;
                }
            }
            // Right band mirrors the left, with fractions measured inward from xMax and applied to
            // corners 2 and 3.
            if(rLerp > 0)
            {
                float lerp = (maskRect.xMax - max.x) / m_effectSize.right;
                if(lerp > 0)
                {
                    var uiVertex = vertices[2];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[2] = uiVertex;

                    uiVertex = vertices[3];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[3] = uiVertex;
                }
                else
                {
                    float rightLerp = (max.x - maskRect.xMax) / size.x;
                    var uiVertex = MathfX.Lerp(vertices[2], vertices[1], rightLerp);
                    var color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[2] = uiVertex;

                    uiVertex = MathfX.Lerp(vertices[3], vertices[0], rightLerp);
                    color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[3] = uiVertex;
                }
                lerp = (maskRect.xMax - min.x) / m_effectSize.right;
                if(lerp < 1)
                {
                    var uiVertex = coreVerts[2];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[2] = uiVertex;

                    uiVertex = coreVerts[3];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[3] = uiVertex;
                }
            }
            // Top and bottom work on lines after the left and right passes. A corner inside two
            // bands gets both alpha factors multiplied, and a moved corner stays on the already
            // clipped vertical edge.
            if(tLerp > 0)
            {
                var lerp = (maskRect.yMax - max.y) / m_effectSize.top;
                if (lerp > 0)
                {
                    var uiVertex = lines[1];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[1] = uiVertex;

                    uiVertex = lines[2];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[2] = uiVertex;
                }
                else
                {
                    // The quad extends above the mask, so the top corners slide down their
                    // vertical edges to yMax and turn transparent.
                    float topLerp = (max.y - maskRect.yMax) / size.y;
                    var uiVertex = MathfX.Lerp(lines[1], lines[0], topLerp);
                    var color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[1] = uiVertex;

                    uiVertex = MathfX.Lerp(lines[2], lines[3], topLerp);
                    color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[2] = uiVertex;
                }
                // Core top corners may already carry a left or right fade; this scales that value
                // again.
                lerp = (maskRect.yMax - min.y) / m_effectSize.top;
                if(lerp < 1)
                {
                    var uiVertex = coreVerts[1];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[1] = uiVertex;

                    uiVertex = coreVerts[2];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[2] = uiVertex;
                }
            }
            // Bottom band mirrors the top, measured upward from yMin and acting on corners 0 and
            // 3.
            if(bLerp>0)
            {
                var lerp = (min.y - maskRect.yMin) / m_effectSize.bottom;
                if (lerp > 0)
                {
                    var uiVertex = lines[0];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[0] = uiVertex;

                    uiVertex = lines[3];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    lines[3] = uiVertex;
                }
                else
                {
                    float bottomLerp = (maskRect.yMin - min.y) / size.y;
                    var uiVertex = MathfX.Lerp(lines[0], lines[1], bottomLerp);
                    var color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[0] = uiVertex;

                    uiVertex = MathfX.Lerp(lines[3], lines[2], bottomLerp);
                    color = uiVertex.color;
                    color.a = 0;
                    uiVertex.color = color;
                    lines[3] = uiVertex;
                }
                lerp = (max.y - maskRect.yMin) / m_effectSize.bottom;
                if(lerp < 1)
                {
                    var uiVertex = coreVerts[0];
                    var color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[0] = uiVertex;

                    uiVertex = coreVerts[3];
                    color = uiVertex.color;
                    color.a = (byte)(color.a * lerp);
                    uiVertex.color = color;
                    coreVerts[3] = uiVertex;
                }
            }

            // Each strip is emitted as bottom-left, top-left, top-right, bottom-right like the
            // core, so the output stays a list of quads. Neighbouring strips share the edge from
            // an outer corner to the matching core corner.
            if (lLerp > 0)
            {
                // left vertices
                verts.Add(lines[0]);
                verts.Add(lines[1]);
                verts.Add(coreVerts[1]);
                verts.Add(coreVerts[0]);
            }

            // Right strip: core edge on its left, outer edge on its right.
            if(rLerp > 0)
            {
                // right vertices
                verts.Add(coreVerts[3]);
                verts.Add(coreVerts[2]);
                verts.Add(lines[2]);
                verts.Add(lines[3]);
            }

            // Top strip: core top edge below, outer top edge above.
            if (tLerp > 0)
            {
                // top vertices
                verts.Add(coreVerts[1]);
                verts.Add(lines[1]);
                verts.Add(lines[2]);
                verts.Add(coreVerts[2]);
            }

            // Bottom strip: outer bottom edge below, core bottom edge above.
            if (bLerp > 0)
            {
                // bottom vertices
                verts.Add(lines[0]);
                verts.Add(coreVerts[0]);
                verts.Add(coreVerts[3]);
                verts.Add(lines[3]);
            }
        }
    }
}

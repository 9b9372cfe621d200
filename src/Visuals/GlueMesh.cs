using System.Collections.Generic;
using UnityEngine;

namespace IncreaseHardMod.Visuals;

/// <summary>
/// The puddle is a domed shell with a seeded, lobed rim, built of rings of vertices around
/// an apex, with a few small drips off the edge.
/// </summary>
internal static class GlueMesh
{
    /// <summary>
    /// 1 apex + 8 × 56 = 449 vertices before the drips.
    /// </summary>
    private const int Sides = 56;
    private const int Rings = 8;

    /// <summary>
    /// The three-dimensional strand between the puddle and the host. Fixed topology,
    /// so the mesh is built once and only its vertices are rewritten as it grows.
    /// </summary>
    internal const int StrandSides = 6;

    internal const int StrandSegments = 10;

    internal static Mesh Puddle(int seed, float radius)
    {
        var random = new System.Random(seed);
        float Range(float a, float b) => a + ((float)random.NextDouble() * (b - a));

        float[] frequencies = [2f, 3f, 5f, 7f];
        float[] amplitudes = [0.13f, 0.09f, 0.05f, 0.03f];

        var phases = new[] { Range(0f, 6.3f), Range(0f, 6.3f), Range(0f, 6.3f), Range(0f, 6.3f) };
        var thickness = radius * 0.11f;

        float Edge(float angle)
        {
            var value = 1f;
            for (var i = 0; i < 4; i++)
            {
                // The amplitudes sum to 0.30, so the rim stays between 0.7 and 1.3 of the radius
                // and never reaches zero.
                value += amplitudes[i] * Mathf.Sin((angle * frequencies[i]) + phases[i]);
            }

            return radius * value;
        }

        // Thickest crown, then a flattening toward the rim, then a rolled edge near the end.
        float Height(float t) =>
            (thickness * Mathf.Pow(Mathf.Max(0f, 1f - (t * t)), 0.55f))
            + (thickness * 0.5f * Mathf.Exp(-Mathf.Pow((t - 0.84f) / 0.08f, 2f)));

        var vertices = new List<Vector3>();
        var triangles = new List<int>();

        vertices.Add(new Vector3(0f, Height(0f), 0f));
        for (var ring = 1; ring <= Rings; ring++)
        {
            var t = ring / (float)Rings;
            for (var i = 0; i < Sides; i++)
            {
                var angle = i * Mathf.PI * 2f / Sides;
                var distance = Edge(angle) * t;
                vertices.Add(new Vector3(
                    Mathf.Cos(angle) * distance,
                    ring == Rings ? 0f : Height(t),
                    Mathf.Sin(angle) * distance));
            }
        }

        for (var i = 0; i < Sides; i++)
        {
            // The apex fan uses the same winding as the ring quads below, so all faces point the
            // same way.
            triangles.AddRange(new[] { 0, 1 + ((i + 1) % Sides), 1 + i });
        }

        for (var ring = 1; ring < Rings; ring++)
        {
            // Ring r starts at index 1 + (r − 1) × Sides, after the apex.
            var low = 1 + ((ring - 1) * Sides);
            var high = 1 + (ring * Sides);
            for (var i = 0; i < Sides; i++)
            {
                var next = (i + 1) % Sides;
                triangles.AddRange(new[]
                {
                    low + i, low + next, high + next,
                    low + i, high + next, high + i,
                });
            }
        }

        // Drips: a few small domes just outside the rim.
        var drips = 4 + random.Next(4);
        for (var d = 0; d < drips; d++)
        {
            var angle = Range(0f, Mathf.PI * 2f);
            var distance = Edge(angle) * Range(1.12f, 1.55f);
            var centre = new Vector3(Mathf.Cos(angle) * distance, 0f, Mathf.Sin(angle) * distance);
            Dome(vertices, triangles, centre, radius * Range(0.05f, 0.11f), thickness * Range(0.35f, 0.7f));
        }

        var mesh = new Mesh { name = "IHM Glue Puddle" };
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    private static void Dome(List<Vector3> vertices, List<int> triangles, Vector3 centre, float radius, float height)
    {
        // Indices are offset past everything already in the list.
        var baseIndex = vertices.Count;
        vertices.Add(centre + (Vector3.up * height));
        for (var ring = 1; ring <= 3; ring++)
        {
            // 3 rings of 14 around an apex, with the last ring flat on the ground.
            var t = ring / 3f;
            for (var i = 0; i < 14; i++)
            {
                var angle = i * Mathf.PI * 2f / 14f;
                vertices.Add(centre + new Vector3(
                    Mathf.Cos(angle) * radius * t,
                    ring == 3 ? 0f : height * Mathf.Sqrt(1f - (t * t)),
                    Mathf.Sin(angle) * radius * t));
            }
        }

        for (var i = 0; i < 14; i++)
        {
            triangles.AddRange(new[] { baseIndex, baseIndex + 1 + ((i + 1) % 14), baseIndex + 1 + i });
        }

        for (var ring = 1; ring < 3; ring++)
        {
            var low = baseIndex + 1 + ((ring - 1) * 14);
            var high = baseIndex + 1 + (ring * 14);
            for (var i = 0; i < 14; i++)
            {
                var next = (i + 1) % 14;
                triangles.AddRange(new[]
                {
                    low + i, low + next, high + next,
                    low + i, high + next, high + i,
                });
            }
        }
    }

    /// <summary>An empty, dynamic noodle mesh with its fixed six-sided tube triangles.</summary>
    internal static Mesh NewStrand()
    {
        var mesh = new Mesh { name = "IHM Glue Strand" };
        // Marked dynamic because its vertices are rewritten every frame.
        mesh.MarkDynamic();

        var rings = StrandSegments + 1;
        // All vertices stay at zero until the first Strand call: 66 vertices and 360 indices.
        var vertices = new Vector3[rings * StrandSides];
        var triangles = new int[StrandSegments * StrandSides * 6];
        var at = 0;
        for (var segment = 0; segment < StrandSegments; segment++)
        {
            for (var side = 0; side < StrandSides; side++)
            {
                var bottom = (segment * StrandSides) + side;
                var bottomNext = (segment * StrandSides) + ((side + 1) % StrandSides);
                // "top" is the same side one ring further along.
                var top = bottom + StrandSides;
                var topNext = bottomNext + StrandSides;
                triangles[at++] = bottom;
                triangles[at++] = top;
                triangles[at++] = bottomNext;
                triangles[at++] = bottomNext;
                triangles[at++] = top;
                triangles[at++] = topNext;
            }
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        return mesh;
    }

    /// <summary>
    /// Regrows a strand's tube from <paramref name="from"/> to <paramref name="to"/>,
    /// with its taper. <paramref name="sag"/> is how far below the straight line the
    /// noodle hangs in its middle.
    /// </summary>
    internal static void Strand(
        Mesh mesh,
        Vector3[] buffer,
        Vector3 from,
        Vector3 to,
        float radius,
        float sag)
    {
        var span = to - from;
        // A zero-length span still needs an axis for the cross products.
        var axis = span.sqrMagnitude > 1e-6f ? span.normalized : Vector3.up;

        // An arbitrary side: whichever axis is not close to the direction of travel.
        var reference = Mathf.Abs(axis.y) > 0.95f ? Vector3.right : Vector3.up;
        var side = Vector3.Cross(axis, reference).normalized;
        var up = Vector3.Cross(side, axis);

        for (var segment = 0; segment <= StrandSegments; segment++)
        {
            var t = segment / (float)StrandSegments;

            // Sags most in the middle, resting at both ends.
            var at = Vector3.Lerp(from, to, t) + (Vector3.down * (sag * 4f * t * (1f - t)));

            // Thinnest in the middle of the span.
            var width = radius * (1f - (0.78f * Mathf.Sin(t * Mathf.PI)));

            for (var i = 0; i < StrandSides; i++)
            {
                var angle = i * Mathf.PI * 2f / StrandSides;
                // The buffer must hold StrandSides × (StrandSegments + 1) vertices, the layout
                // NewStrand's triangles index.
                buffer[(segment * StrandSides) + i] = at + (((side * Mathf.Cos(angle)) + (up * Mathf.Sin(angle))) * width);
            }
        }

        // Normals are recalculated each time because the shape changes on every call.
        mesh.vertices = buffer;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }
}

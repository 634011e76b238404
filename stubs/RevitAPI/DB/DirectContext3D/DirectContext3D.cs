// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public interface IDirectContext3DServer : IExternalServer
    {
        string GetApplicationId();
        string GetSourceId();
        bool UsesHandles();
        bool CanExecute(View dBView);
        Outline GetBoundingBox(View dBView);
        bool UseInTransparentPass(View dBView);
        void RenderScene(View dBView, DisplayStyle displayStyle);
    }

    [Flags]
    public enum VertexFormatBits
    {
        Position = 1,
        PositionNormal = 2,
        PositionColored = 4,
        PositionNormalColored = 8,
    }

    public enum PrimitiveType
    {
        PointList,
        LineList,
        TriangleList,
    }

    public class VertexPositionColored
    {
        public VertexPositionColored(XYZ position, ColorWithTransparency color)
        {
            Position = position;
            Color = color;
        }

        public XYZ Position { get; }
        public ColorWithTransparency Color { get; }

        // Three floats for the position, one for the packed colour.
        public static int GetSizeInFloats() => 4;
    }

    public class IndexTriangle
    {
        public IndexTriangle(int index0, int index1, int index2)
        {
            Index0 = index0;
            Index1 = index1;
            Index2 = index2;
        }

        internal int Index0 { get; }
        internal int Index1 { get; }
        internal int Index2 { get; }

        public static int GetSizeInShortInts() => 3;
    }

    /// <summary>
    /// IndexLine here has no constructor, and IndexBuffer has no GetIndexStreamLine. So lines
    /// cannot be written into an index buffer in this stub, unlike Revit, which offers both.
    /// </summary>
    public class IndexLine
    {
        public static int GetSizeInShortInts() => 2;
    }

    // A buffer of vertices; a stream writes into it while it is mapped.
    public class VertexBuffer : IDisposable
    {
        internal readonly List<VertexPositionColored> Vertices = new List<VertexPositionColored>();
        private bool disposed;

        public VertexBuffer(int sizeInFloats)
        {
            SizeInFloats = sizeInFloats;
        }

        internal int SizeInFloats { get; }
        internal bool IsMapped { get; private set; }

        public void Map(int sizeInFloats)
        {
            if (sizeInFloats > SizeInFloats)
                throw new Exceptions.ArgumentException("The mapped size exceeds the buffer.");
            IsMapped = true;
        }

        public void Unmap() => IsMapped = false;

        public VertexStreamPositionColored GetVertexStreamPositionColored()
        {
            if (!IsMapped)
                throw new Exceptions.InvalidOperationException("The buffer is not mapped.");
            return new VertexStreamPositionColored(this);
        }

        public bool IsValid() => !disposed;

        public void Dispose() => disposed = true;
    }

    public class VertexStreamPositionColored
    {
        private readonly VertexBuffer buffer;

        internal VertexStreamPositionColored(VertexBuffer buffer)
        {
            this.buffer = buffer;
        }

        public void AddVertex(VertexPositionColored vertex)
        {
            if ((buffer.Vertices.Count + 1) * VertexPositionColored.GetSizeInFloats() > buffer.SizeInFloats)
                throw new Exceptions.InvalidOperationException("The vertex buffer is full.");
            buffer.Vertices.Add(vertex);
        }
    }

    // A buffer of indices (in short ints: 3 per triangle, 2 per line).
    public class IndexBuffer : IDisposable
    {
        internal readonly List<int> Indices = new List<int>();
        private bool disposed;

        public IndexBuffer(int sizeInShortInts)
        {
            SizeInShortInts = sizeInShortInts;
        }

        internal int SizeInShortInts { get; }
        internal bool IsMapped { get; private set; }

        public void Map(int sizeInShortInts)
        {
            if (sizeInShortInts > SizeInShortInts)
                throw new Exceptions.ArgumentException("The mapped size exceeds the buffer.");
            IsMapped = true;
        }

        public void Unmap() => IsMapped = false;

        public IndexStreamTriangle GetIndexStreamTriangle()
        {
            if (!IsMapped)
                throw new Exceptions.InvalidOperationException("The buffer is not mapped.");
            return new IndexStreamTriangle(this);
        }

        internal void Add(params int[] indices)
        {
            if (Indices.Count + indices.Length > SizeInShortInts)
                throw new Exceptions.InvalidOperationException("The index buffer is full.");
            Indices.AddRange(indices);
        }

        public bool IsValid() => !disposed;

        public void Dispose() => disposed = true;
    }

    public class IndexStreamTriangle
    {
        private readonly IndexBuffer buffer;
        internal IndexStreamTriangle(IndexBuffer buffer)
        {
            this.buffer = buffer;
        }
        public void AddTriangle(IndexTriangle triangle) => buffer.Add(triangle.Index0, triangle.Index1, triangle.Index2);
    }

    public class VertexFormat : IDisposable
    {
        private bool disposed;
        public VertexFormat(VertexFormatBits vertexFormatBits) { VertexFormatBits = vertexFormatBits; }
        public VertexFormatBits VertexFormatBits { get; }
        public bool IsValid() => !disposed;
        public void Dispose() => disposed = true;
    }

    public class EffectInstance : IDisposable
    {
        private bool disposed;
        public EffectInstance(VertexFormatBits vertexFormatBits) { VertexFormatBits = vertexFormatBits; }
        public VertexFormatBits VertexFormatBits { get; }
        public bool IsValid() => !disposed;
        public void Dispose() => disposed = true;
    }

    public class Camera
    {
        internal Camera(double horizontalExtent, XYZ viewDirection)
        {
            HorizontalExtent = horizontalExtent;
            ViewDirection = viewDirection;
        }

        public double HorizontalExtent { get; }
        internal XYZ ViewDirection { get; }
    }

    // What one FlushBuffer call drew: the primitives with their vertices.
    public class FlushedBuffer
    {
        internal FlushedBuffer(PrimitiveType primitiveType, int primitiveCount, IList<VertexPositionColored> vertices, IList<int> indices, bool transparentPass)
        {
            PrimitiveType = primitiveType;
            PrimitiveCount = primitiveCount;
            Vertices = vertices;
            Indices = indices;
            TransparentPass = transparentPass;
        }

        public PrimitiveType PrimitiveType { get; }
        public int PrimitiveCount { get; }
        public IList<VertexPositionColored> Vertices { get; }
        public IList<int> Indices { get; }
        public bool TransparentPass { get; }
    }

    // The drawing context of the pass being rendered; flushed buffers are recorded.
    public static class DrawContext
    {
        private static bool transparentPass;
        /// <summary>
        /// In this stub the clip rectangle is fixed at 0, 0, 1000, 800 and the camera's horizontal
        /// extent at 100, while Revit reports those of the view being drawn. Only the camera's
        /// direction follows the view, and DrawView sets it.
        /// </summary>
        private static Rectangle clipRectangle = new Rectangle(0, 0, 1000, 800);
        private static Camera camera = new Camera(100.0, XYZ.BasisZ.Negate());
        private static List<FlushedBuffer> flushed = new List<FlushedBuffer>();

        public static bool IsTransparentPass() => transparentPass;

        public static Rectangle GetClipRectangle() => new Rectangle(clipRectangle.Left, clipRectangle.Top, clipRectangle.Right, clipRectangle.Bottom);

        public static Camera GetCamera() => camera;

        /// <summary>
        /// Revit draws the buffers, but this stub only records them for DrawView to return. It
        /// ignores indexCount, vertexFormat and effectInstance, and uses vertexCount only to cut
        /// the recorded vertices.
        /// </summary>
        public static void FlushBuffer(VertexBuffer vertexBuffer, int vertexCount, IndexBuffer indexBuffer, int indexCount, VertexFormat vertexFormat, EffectInstance effectInstance, PrimitiveType primitiveType, int start, int primitiveCount)
        {
            if (vertexBuffer == null || indexBuffer == null || !vertexBuffer.IsValid() || !indexBuffer.IsValid())
                throw new Exceptions.ArgumentException("The buffers are not valid.");
            if (vertexBuffer.IsMapped || indexBuffer.IsMapped)
                throw new Exceptions.InvalidOperationException("The buffers must be unmapped before they are flushed.");
            int perPrimitive = primitiveType == PrimitiveType.TriangleList ? 3 : primitiveType == PrimitiveType.LineList ? 2 : 1;
            List<int> indices = indexBuffer.Indices.Skip(start * perPrimitive).Take(primitiveCount * perPrimitive).ToList();
            flushed.Add(new FlushedBuffer(primitiveType, primitiveCount, vertexBuffer.Vertices.Take(vertexCount).ToList(), indices, transparentPass));
        }

        // host side: Revit draws the view: every active DirectContext3D server that can draw it
        // renders its opaque pass, and its transparent pass if it uses one; returns what was flushed
        public static IList<FlushedBuffer> DrawView(View view, DisplayStyle displayStyle)
        {
            flushed = new List<FlushedBuffer>();
            camera = new Camera(camera.HorizontalExtent, view.ViewDirection);
            var service = (MultiServerService)ExternalServiceRegistry.GetService(ExternalService.ExternalServices.BuiltInExternalServices.DirectContext3DService);
            foreach (Guid id in service.GetActiveServerIds())
            {
                var server = service.GetServer(id) as IDirectContext3DServer;
                if (server == null || !server.CanExecute(view))
                    continue;
                transparentPass = false;
                server.RenderScene(view, displayStyle);
                if (server.UseInTransparentPass(view))
                {
                    transparentPass = true;
                    server.RenderScene(view, displayStyle);
                    transparentPass = false;
                }
            }
            return flushed.ToList();
        }
    }
}

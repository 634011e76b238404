/*
 * DirectContext3D server that draws geometry from an IMeshProvider into 3D views of its
 * UIDocument's document. Revit calls CanExecute to pick views, GetBoundingBox for the extent,
 * UseInTransparentPass to choose passes, and RenderScene to draw. RenderScene keeps one cached
 * RenderingPassBufferStorage for the opaque pass and one for the transparent pass, picked by the
 * provider's RequiresTransparentPass. It rebuilds the cached storage when NeedsUpdate reports a
 * change and then flushes it. Triangles are streamed once per build, while lines are streamed
 * again on every flush.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit.Views
{
    public class DrawingServer : IDirectContext3DServer
    {
        /// <summary>
        /// Made fresh in each constructor call, so every instance reports its own server id.
        /// </summary>
        private Guid            guid_;
        private IMeshProvider   meshProvider_;
        private UIDocument      uiDocument_;
        private RenderingPassBufferStorage    nonTransparentBuffer_;
        private RenderingPassBufferStorage    transparentBuffer_;

        public DrawingServer( UIDocument uiDoc, IMeshProvider meshProvider )
        {
            guid_            = Guid.NewGuid();
            uiDocument_      = uiDoc;
            meshProvider_    = meshProvider;
        }

        public Guid GroupGuid { get; set; }
        //IExternalServer methods
        public Guid GetServerId()
        {
            return guid_;
        }

        public string GetVendorId()
        {
            return "alnoRix";
        }

        public ExternalServiceId GetServiceId()
        {
            // Binds the server to Revit's built-in DirectContext3D external service.
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public string GetName()
        {
            return "pelriVio Drawing Server";
        }

        public string GetDescription()
        {
            return "General purpose drawing server for pelriVio CAD Solutions.";
        }

        public string GetApplicationId()
        {
            return "";
        }

        public string GetSourceId()
        {
            return "";
        }

        public bool UsesHandles()
        {
            return false;
        }

        //DrawingServer methods
        public bool CanExecute( View view )
        {
            // Only a valid 3D view of this same document qualifies; a plan view, or a 3D view from
            // another document, gives false.
            if ( Document == null || !Document.IsValidObject ) return false;
            if ( view == null || !view.IsValidObject ) return false;

            return ( view.ViewType == ViewType.ThreeD ) && ( Document.Equals( view.Document ) );
        }

        public Outline GetBoundingBox( View view )
        {
            try
            {
                BoundingBoxXYZ bBoxXYZ = meshProvider_.BoundingBox;
                // Outline is built from the provider's box corners, so it tracks whatever
                // BoundingBox the provider reports at call time.
                Outline outline        = new Outline( bBoxXYZ.Min, bBoxXYZ.Max );
                return outline;
            }
            catch ( Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// When this is true, Revit also calls RenderScene during the transparent pass, and
        /// RenderScene then fills transparentBuffer_ instead of nonTransparentBuffer_.
        /// </summary>
        public bool UseInTransparentPass( View view )
            => meshProvider_.RequiresTransparentPass;

        public void RenderScene( View view, DisplayStyle displayStyle )
        {
            try
            {
                //Initialize 
                if ( !meshProvider_.RequiresTransparentPass && ( nonTransparentBuffer_ == null
                                                                 || nonTransparentBuffer_.NeedsUpdate( view, displayStyle ) ) )
                    nonTransparentBuffer_ =
                        new RenderingPassBufferStorage( view, displayStyle, meshProvider_ );

                // For a transparent provider only this buffer is built; in the opaque pass the
                // other field stays null.
                if ( meshProvider_.RequiresTransparentPass && ( transparentBuffer_ == null
                                                                || transparentBuffer_.NeedsUpdate( view, displayStyle ) ) )
                    transparentBuffer_ =
                        new RenderingPassBufferStorage( view, displayStyle, meshProvider_ );

                //Flush buffer to draw
                RenderingPassBufferStorage storage =
                    Autodesk.Revit.DB.DirectContext3D.DrawContext.IsTransparentPass()
                        ? transparentBuffer_
                        : nonTransparentBuffer_;

                // The null check covers the pass whose buffer was never built, such as the opaque
                // pass of a transparent provider, and draws nothing there.
                storage?.FlushBuffer();
            }
            catch ( Exception )
            {
                //we must not tear the UI database down
            }
        }

        public Document Document
        {
            // Null when no UIDocument was given, and CanExecute then returns false.
            get { return uiDocument_?.Document; }
        }

        #region RenderingPassBufferStorage

        /// <summary>
        /// Holds the triangle buffers streamed once at construction, plus the display style, zoom
        /// and view direction used to decide when to rebuild.
        /// </summary>
        internal class RenderingPassBufferStorage
        {
            private XYZ      viewDirection_;
            private IMeshProvider meshProvider_;
            private double   zoomScale_ = 0; 

            public RenderingPassBufferStorage( View view, DisplayStyle displayStyle, IMeshProvider meshProvider )
            {
                DisplayStyle = displayStyle;
                View          = view;
                meshProvider_ = meshProvider;
                // viewDirection_ is set only when the provider asks for camera-change passes;
                // otherwise it stays null and NeedsUpdate treats the direction as unchanged.
                if ( meshProvider.RequiresCameraChangePass ) 
                    viewDirection_ = view.ViewDirection;

                // Both the vertex format and the effect use colored positions, which matches the
                // format FlushBuffer passes to DrawContext.
                FormatBits = VertexFormatBits.PositionColored;

                VertexFormat  = new VertexFormat( FormatBits );
                EffectInstance = new EffectInstance( FormatBits );

                //GenerateBuffer
                meshProvider.View = View;

                int                vbC, pC;
                VertexBuffer vb;
                IndexBuffer  ib;
                // meshProvider.View is set before this call so the provider can stream triangles
                // for this view; the call returns the vertex count, the vertex buffer, the
                // triangle count and the index buffer.
                meshProvider.StreamTriangles( out vbC, out vb, out pC, out ib );

                VertexBufferCount = vbC;
                PrimitiveCount    = pC;
                VertexBuffer      = vb;
                IndexBuffer       = ib;
            }

            public void FlushBuffer()
            {
                int                lvbC;
                int                lpC;
                VertexBuffer vbl;
                IndexBuffer  ibl;
                // Lines are requested on each flush and are not cached, so line changes show
                // without a buffer rebuild.
                meshProvider_.StreamLines( out lvbC, out vbl, out lpC, out ibl );

                if ( lpC > 0 )
                {
                    // The index count is the line count times shorts per line; 10 lines with 2
                    // shorts each give 20.
                    DrawContext.FlushBuffer( vbl,
                                             lvbC,
                                             ibl,
                                             lpC * IndexLine.GetSizeInShortInts(),
                                             new VertexFormat( VertexFormatBits.PositionColored ),
                                             new EffectInstance( VertexFormatBits.PositionColored ),
                                             PrimitiveType.LineList,
                                             0,
                                             lpC );
                }

                if ( PrimitiveCount > 0 )
                {
                    // 10 triangles with 3 shorts each give an index count of 30; a fresh
                    // VertexFormat and EffectInstance are passed on each flush.
                    DrawContext.FlushBuffer( VertexBuffer,
                                             VertexBufferCount,
                                             IndexBuffer,
                                             PrimitiveCount * IndexTriangle.GetSizeInShortInts(),
                                             new VertexFormat( VertexFormatBits.PositionColored ),
                                             new EffectInstance( VertexFormatBits.PositionColored ),
                                             PrimitiveType.TriangleList,
                                             0,
                                             PrimitiveCount );
                }
            }

            public bool NeedsUpdate( View view, DisplayStyle newDisplayStyle )
            {
                //Render when arbitrary camera changes
                if ( newDisplayStyle != DisplayStyle ) return true;

                Rectangle clipRect = DrawContext.GetClipRectangle();
                int       width    = clipRect.Right - clipRect.Left;

                double horizontal_extend = DrawContext.GetCamera().HorizontalExtent;

                // World units per pixel; a horizontal extent of 20 over a clip width of 1000
                // pixels gives 0.02. A change of more than 0.001 counts as a zoom change.
                double zoomScale = horizontal_extend / width;

                // On a change the new zoom and direction are recorded before true is returned; a
                // null viewDirection_ falls back to true, so a direction mismatch is never
                // reported.
                if ( Math.Abs( zoomScale_ - zoomScale ) > 0.001 || !( viewDirection_?.IsAlmostEqualTo( view.ViewDirection ) ?? true ) )
                {
                    zoomScale_     = zoomScale;
                    viewDirection_ = view.ViewDirection;
                    return true;
                }

                //No new geo impact
                if ( PrimitiveCount == 0 ) return false;

                //One time gpu update requirements
                if ( VertexBuffer != null && VertexBuffer.IsValid()
                     && IndexBuffer != null && IndexBuffer.IsValid()
                     && VertexFormat != null && VertexFormat.IsValid()
                     && EffectInstance != null && EffectInstance.IsValid() )
                    return false;
                else return true; //oha, we need at least one initial pass
            }

            //Properties
            public View               View           { get; }
            public DisplayStyle       DisplayStyle   { get; }

            public VertexFormatBits   FormatBits     { get; }
            /// <summary>
            /// Number of triangles; when it is 0, FlushBuffer skips the triangle draw and
            /// NeedsUpdate skips the GPU validity checks.
            /// </summary>
            public int                PrimitiveCount { get; }
            public int                VertexBufferCount { get; }
            public VertexBuffer       VertexBuffer   { get; }
            public IndexBuffer        IndexBuffer    { get; }
            public VertexFormat       VertexFormat   { get; }
            public EffectInstance     EffectInstance { get; }
        }

        #endregion
    }
}

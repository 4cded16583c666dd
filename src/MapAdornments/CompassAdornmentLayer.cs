namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapAdornments
{
    using System.Collections.ObjectModel;
    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Extends the AdornmentLayer to allow for drawing of a compas.
    /// Modified from EssentialsSampleApp of ThinkGeo MapSuite.
    /// </summary>
    internal class CompassAdornmentLayer : AdornmentLayer
    {
        private GeoImage needleImage;
        private GeoImage frameImage;
        private Position position;
        private int sizePercentage;
        /// <summary>
        /// Defaults to 0 and rotates only the needle. The frame is always drawn unrotated.
        /// </summary>
        private float rotateAngle;

        /// <summary>
        /// compass layer.
        /// </summary>
        /// <param name="needleImage">The needle image.</param>
        /// <param name="position">Specifies where the compass should be drawn.</param>
        /// <param name="sizePercentage">Specifies the compass size [0~100].</param>
        public CompassAdornmentLayer(GeoImage needleImage, Position position, int sizePercentage)
        {
            this.needleImage = needleImage;
            this.position = position;
            // This constructor leaves frameImage null, so only the needle is drawn.
            this.sizePercentage = sizePercentage;
        }

        /// <summary>
        /// compass layer.
        /// </summary>
        /// <param name="needleImage">The needle image.</param>
        /// <param name="frameImage">The frame image.</param>
        /// <param name="position">Specifies where the compass should be drawn.</param>
        /// <param name="sizePercentage">Specifies the compass size.</param>
        public CompassAdornmentLayer(GeoImage needleImage, GeoImage frameImage, Position position, int sizePercentage)
        {
            this.needleImage = needleImage;
            this.frameImage = frameImage;
            this.position = position;
            this.sizePercentage = sizePercentage;
        }

        /// <summary>
        /// Gets or sets the needle image.
        /// </summary>
        public GeoImage NeedleImage
        {
            get { return needleImage; }
            set { needleImage = value; }
        }

        /// <summary>
        /// Gets or sets FrameImage  [ DefaultValue: None ].
        /// </summary>
        public GeoImage FrameImage
        {
            get { return frameImage; }
            set { frameImage = value; }
        }

        /// <summary>
        /// Gets or sets __RotateAngle of the Needle Image [Default: 0 ]
        /// </summary>
        public float RotateAngle
        {
            get { return rotateAngle; }
            set { rotateAngle = value; }
        }

        /// <summary>
        /// Gets or sets the position of the compass.
        /// </summary>
        public Position Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Gets or sets __SizePercentage __[ DefaultValue: 0 ].
        /// </summary>
        public int SizePercentage
        {
            get { return sizePercentage; }
            set { sizePercentage = value; }
        }

        /// <summary>
        /// Draw Compass Layers
        /// </summary>
        /// <param name="canvas">The canvas that this layer will draw on.</param>
        /// <param name="labelsInAllLayers"> </param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // region: Computing_the_Needle_Position
            int padding = 10;
            int compassX = 0;
            int compassY = 0;
            // Multiplies before the integer division to keep precision. For example, 50% of a
            // 65-pixel image gives 32. A percentage of 0 gives a zero-sized image.
            int scaleImageWidth = sizePercentage * needleImage.GetWidth() / 100;
            int scaleImageHeight = sizePercentage * needleImage.GetHeight() / 100;
            // The coordinates are the image centre, set half the scaled size plus 10 pixels in
            // from the chosen corner. For example, a 64x64 image at UpperLeft centres at (42,42).
            // Any other Position leaves the centre at (0,0).
            switch (position)
            {
                case Position.UpperLeft:
                    compassX = scaleImageWidth / 2 + padding;
                    compassY = scaleImageHeight / 2 + padding;

                    break;
                case Position.UpperRight:
                    compassX = (int)canvas.Width - scaleImageWidth / 2 - padding;
                    compassY = scaleImageHeight / 2 + padding;

                    break;
                case Position.LowerLeft:
                    compassX = scaleImageWidth / 2 + padding;
                    compassY = (int)canvas.Height - scaleImageHeight / 2 - padding;

                    break;
                case Position.LowerRight:
                    compassX = (int)canvas.Width - scaleImageWidth / 2 - padding;
                    compassY = (int)canvas.Height - scaleImageHeight / 2 - padding;

                    break;
            }

            // endregion
            canvas.DrawScreenImage(needleImage, compassX, compassY, scaleImageWidth, scaleImageHeight, DrawingLevel.LevelFour, 0, 0, rotateAngle);

            // The frame is drawn after the needle, at the same centre, size and level, with a
            // fixed angle of 0.
            if (frameImage != null)
            {
                canvas.DrawScreenImage(frameImage, compassX, compassY, scaleImageWidth, scaleImageHeight, DrawingLevel.LevelFour, 0, 0, 0);
            }
        }
    }
}

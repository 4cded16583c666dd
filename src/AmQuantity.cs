namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using LANNOLOR.Mike1D.Generic;

    /// <summary>
    /// The am quantity.
    /// </summary>
    internal class AmQuantity
    {
        /// <summary>
        /// Gets the inner quantity.
        /// </summary>
        public IQuantity InnerQuantity { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AmQuantity"/> class.
        /// Construct AmQuantity
        /// </summary>
        /// <param name="v">
        /// </param>
        public AmQuantity(IQuantity v)
        {
            this.InnerQuantity = v;
        }

        /// <summary>
        /// override the ToString
        /// </summary>
        /// <returns>
        /// </returns>
        public override string ToString()
        {
            // The description is also the display text, for example when this object is an item in
            // a list control; a null InnerQuantity makes this throw.
            return this.InnerQuantity.Description;
        }
    }
}

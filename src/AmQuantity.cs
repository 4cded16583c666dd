namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo
{
    using LANNOLOR.Mike1D.Generic;

    /// <summary>
    /// The am quantity.
    /// </summary>
    internal class AmQuantity
    {
        /// <summary>
        /// Gets the innter O.
        /// </summary>
        public IQuantity InnterO { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AmQuantity"/> class.
        /// Construct AmQuantity
        /// </summary>
        /// <param name="v">
        /// </param>
        public AmQuantity(IQuantity v)
        {
            this.InnterO = v;
        }

        /// <summary>
        /// override the ToString
        /// </summary>
        /// <returns>
        /// </returns>
        public override string ToString()
        {
            return this.InnterO.Description;
        }
    }
}

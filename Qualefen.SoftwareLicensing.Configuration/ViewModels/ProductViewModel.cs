using System;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Represents the view model for a product
    /// </summary>
    internal class ProductViewModel : NotificationObject, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductViewModel"/> class
        /// </summary>
        /// <param name="product">Product associated with this view model</param>
        public ProductViewModel(Product product)
        {
            // store product
            Product = product;

            // subscribe to events
            Product.ErrorChanged += Product_ErrorChanged;
        }

        /// <summary>
        /// Gets the product associated with this view model
        /// </summary>
        public Product Product { get; private set; }

        /// <summary>
        /// Gets the error, if any, otherwise an empty string
        /// </summary>
        /// <remarks>
        /// Gets the error notifying the user that more than one entitlement is associated with a product
        /// but that their concurrency equals zero
        /// </remarks>
        public string Error
        {
            get
            {
                return Product.Error;
            }
        }

        /// <summary>
        /// Unsubscribes events
        /// </summary>
        public void Dispose()
        {
            // Dispose must be called to unsubscribe; otherwise the Product keeps this view model
            // alive through the event handler.
            if (Product != null)
            {
                Product.ErrorChanged -= Product_ErrorChanged;
            }
        }

        /// <summary>
        /// Called by the product error changed event
        /// </summary>
        private void Product_ErrorChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Error");
        }
    }
}

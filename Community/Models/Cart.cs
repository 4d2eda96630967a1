/*
 * Holds one cart line for a buyer and variant: quantity, prices and pictures, with the line total
 * derived on read.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Community.Models
{
    public class Cart
    {
        public int orderfor { get; set; }
        public string businessname { get; set; }
        public int buyerid { get; set; }
        public int variantid { get; set; }
        public string itemname { get; set; }
        public int orderqty { get; set; }
        public double mrp { get; set; }
        public double sellingprice { get; set; }
        /// <summary>
        /// Recomputed on every read, never stored: orderqty 3 at sellingprice 49.5 gives 148.5.
        /// </summary>
        public double itemamount
        {
            get
            {
                return this.orderqty * sellingprice;
            }
        }
        public ImageSource itemimage { get; set; }

        public List<ModelVariantImages> images { get; set; }
    }
}

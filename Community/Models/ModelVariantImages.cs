namespace Community.Models
{
    /// <summary>
    /// An image of a product variant (Cart.images).
    /// </summary>
    public class ModelVariantImages
    {
    }
}

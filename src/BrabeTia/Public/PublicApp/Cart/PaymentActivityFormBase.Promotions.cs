namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class PaymentActivityFormBase
    {
        /// <summary>
        /// A sign-up's checkout applies the same code-free promotions as a product checkout.
        /// </summary>
        protected void SetPromotions()
        {
            promotions = PaymentFormBase.ActivePromotions(_dbContextFactory);
        }
    }
}

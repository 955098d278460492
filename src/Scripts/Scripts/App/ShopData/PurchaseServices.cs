namespace PurchaseServices
{
}

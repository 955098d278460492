namespace UI.Campaign
{
}

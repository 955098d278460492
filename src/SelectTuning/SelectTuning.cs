namespace SelectTuning
{
}

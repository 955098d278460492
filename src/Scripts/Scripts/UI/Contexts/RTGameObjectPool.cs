namespace RTGameObjectPool
{
}

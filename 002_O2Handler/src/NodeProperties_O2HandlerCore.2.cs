namespace O2Handler
{
}

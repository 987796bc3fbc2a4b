namespace AudioSystem
{
}

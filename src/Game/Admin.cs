namespace Admin
{
}

namespace Assets.Scripts.Helpers
{
}

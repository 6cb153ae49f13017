/// <summary>
/// Kind of item. Default is any ordinary item; Quest items are never dropped.
/// </summary>
public enum ItemType
{
    Default,
    Wood,
    Food,
    Quest
}

/// <summary>
/// Something the player can use with E. PlayerInteractor finds it on a collider's parents, shows
/// the prompt and calls Interact.
/// </summary>
public interface IInteractable
{
    string InteractionPrompt { get; }
    void Interact(PlayerInteractor player);
}

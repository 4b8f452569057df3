/// <summary>
/// Relays both parameterless calls to the same-named methods of the assigned CandyPopBud, which
/// must be set first.
/// </summary>
public class CPBAnimEvent : UnityEngine.MonoBehaviour
{
    public LethalMinExtras.CandyPopBud candyPopBud = null!;

    public void PlayOpenSfx()
    {
        candyPopBud.PlayOpenSfx();
    }

    public void PlayCloseSfx()
    {
        candyPopBud.PlayCloseSfx();
    }
}

using UnityEngine;
using UnityEngine.Events;

// The player's sign-in state. The sign-in service itself is not part of this code.
public class Auth : MonoBehaviour
{
    public static Auth Instance { get; private set; }
    public static bool ExistsAndLoggedIn => Instance != null && Instance.LoggedIn;

    public event UnityAction LoginFinished;
    public event UnityAction LogoutHappened;

    public bool LoggedIn { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void FinishLogin()
    {
        LoggedIn = true;
        LoginFinished?.Invoke();
    }

    public void Logout()
    {
        LoggedIn = false;
        LogoutHappened?.Invoke();
    }
}

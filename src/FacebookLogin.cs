/*
 * Signs the player in to Facebook with the public_profile read permission, initialising the SDK
 * first if it is not ready, and reports the outcome through the error or notification menu.
 */
using Facebook.Unity;

/// <summary>
/// Facebook sign-in; the SDK is initialised when this is made.
/// </summary>
public class FacebookLogin
{
    private static readonly string[] readPermissions = { "public_profile" };

    public FacebookLogin()
    {
        FB.Init();
    }

    public void DoLogin()
    {
        if (FB.IsInitialized)
        {
            LogIn();
        }
        else
        {
            FB.Init(LogIn);
        }
    }

    private void LogIn()
    {
        FB.LogInWithReadPermissions(readPermissions, OnLoginResult);
    }

    private void OnLoginResult(ILoginResult result)
    {
        // Cancellation is checked before the error text, so a cancelled login that also carries an
        // error shows only the cancel message.
        if (result.Cancelled)
        {
            ErrorMenu.Show("Facebook login cancelled");
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            ErrorMenu.Show("Facebook login failed: " + result.Error);
        }
        else
        {
            SimpleNotificationMenu.Show("Connected to Facebook");
        }
    }
}

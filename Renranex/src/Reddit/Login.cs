/*
 * Bindable state with a login flag and two string values. Each setter raises change notification
 * through RaiseAndSet.
 */
using Renranex.Lib;
using Renranex.Registration;

namespace Renranex.Reddit
{
    public class Login : NotifyBase
    {
        bool isLoggedIn;
        
        public bool IsLoggedIn
        {
            get { return isLoggedIn; }
            set
            {
                this.RaiseAndSet(ref isLoggedIn, value);
            }
        }
        string text1;
        public string Text1 {
            get { return text1; }
            set
            {
                this.RaiseAndSet(ref text1, value);
            }
        }

        string text2;
        public string Text2
        {
            get { return text2; }
            set
            {
                this.RaiseAndSet(ref text2, value);
            }
        }
    }
}

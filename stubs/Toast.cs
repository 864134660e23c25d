// Stand-in for EasyUI Toast (EasyUI.Toast.Toast): the text goes to the engine host, which prints it.
using UnityEngine;

namespace EasyUI.Toast
{
    public static class Toast
    {
        public static void Show(string text, float duration)
        {
            EngineHost.ShowToast(text, duration);
        }
    }
}

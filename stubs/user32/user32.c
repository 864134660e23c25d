/* Stand-in for Windows' user32.dll: the two calls JalveLinManager imports.
   There is no taskbar on this desktop, so FindWindow finds none and ShowWindow does nothing. */

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return 0;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 0; /* FALSE: the window was not visible before */
}

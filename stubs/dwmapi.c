/* Stand-in for Windows' dwmapi.dll (the window compositor), which this machine lacks: built into
   libdwmapi.so, it takes any window attribute and answers 0 (S_OK), as DWM does when it applies it. */
long long DwmSetWindowAttribute(void *hwnd, unsigned int attribute, void *value, unsigned int size)
{
    return 0;
}

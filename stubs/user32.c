/* Stand-in for user32.dll's SetProcessDPIAware, which only Windows has: X11 does not scale windows
   per DPI, so there is nothing to set. The build compiles this into libuser32.so beside Program.exe. */
int SetProcessDPIAware(void) { return 1; }

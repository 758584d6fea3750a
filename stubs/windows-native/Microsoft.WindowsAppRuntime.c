/* Stand-in for Microsoft.WindowsAppRuntime.dll (the Windows App SDK runtime) on Linux: the
   entry the program's module initializer calls. There is no runtime to load here. */
int WindowsAppRuntime_EnsureIsLoaded(void) { return 0; }

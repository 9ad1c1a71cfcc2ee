rem Builds the launcher and the stand-in core lgcore.dll beside it; needs MinGW-w64's gcc on the PATH.
dotnet build src\XiaoYaoYouLauncher.csproj
if %errorlevel% neq 0 exit /b %errorlevel%
gcc -shared -O2 -Wl,--kill-at -o src\bin\Debug\net10.0-windows\lgcore.dll stubs\lgcore\lgcore.c

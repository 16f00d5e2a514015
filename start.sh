#!/usr/bin/env bash
# Starts the game as Android would, on this machine: builds, writes the config and fonts (data-gen),
# starts the game-server stand-in on 127.0.0.1:$GAMESERVER_PORT (default 9000) and runs the app in the Android host.
# Input lines (tap x y, drag x1 y1 x2 y2, key NAME, text ..., back, pause, resume, wait ms,
# screencap file.png, quit) are read from standard input.
set -e
cd "$(dirname "$0")"
export EGL_PLATFORM=surfaceless
dotnet build Game.sln -v q -nologo
mkdir -p run
dotnet run --no-build --project data-gen -- data run/android/sdcard/belsalin/pathofwar
PORT=${GAMESERVER_PORT:-9000}
sed -i "s/127.0.0.1:9000/127.0.0.1:$PORT/" run/android/sdcard/belsalin/pathofwar/config.json
ln -sfn ../data/system run/system
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll $PORT run/gameserver-accounts.txt &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
cd run
ANDROID_DATA="$PWD/android" dotnet ../stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll \
	--manifest ../003_AndroidApp/AndroidManifest.xml "$@"

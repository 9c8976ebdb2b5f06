#!/bin/sh
# Stand-in for the game's start script: starts the game stand-in (stubs/GameStandIn) in the caller's
# working folder. LORVIVIO_GAME_STANDIN names the built GameStandIn.dll.
exec dotnet "$LORVIVIO_GAME_STANDIN"

#!/usr/bin/env bash
# Installs what the build, the content and the games need on a Debian machine (x86_64 or arm64).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq xvfb xauth xdotool imagemagick ffmpeg fonts-dejavu-core \
	libgl1 libglx-mesa0 libgl1-mesa-dri libegl1 libegl-mesa0 libgbm1 \
	libx11-6 libxext6 libxcursor1 libxi6 libxrandr2 libxss1 libsdl2-2.0-0 libopenal-dev >/dev/null
# MGCB finds fonts with fc-match; on arm64 its package has no FreeImage/FreeType natives, so the
# system ones (under their unversioned .so names) serve PNG import and fonts.
apt-get install -y -qq fontconfig libfreeimage-dev libfreetype-dev >/dev/null
# MGCB runs its audio and video importers through these two names.
ln -sf "$(command -v ffmpeg)" /usr/local/bin/mgcb-ffmpeg
ln -sf "$(command -v ffprobe)" /usr/local/bin/mgcb-ffprobe
cd "$(dirname "$0")/.."
dotnet tool restore

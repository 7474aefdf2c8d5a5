#!/usr/bin/env bash
# Regenerates the binary placeholder sources (blank PNGs, tones, song, videos) with ImageMagick and
# ffmpeg. The outputs are committed; run this only to change them.
set -euo pipefail
cd "$(dirname "$0")"
png() { mkdir -p "$(dirname "$1")"; convert -size "$2" "xc:$3" "PNG24:$1"; }
# A frame of colour $3 and width $4 on a transparent inside (tinted by the code that draws it).
frame() { w=${2%x*}; h=${2#*x}; convert -size "$2" xc:none -fill none -stroke "$3" -strokewidth "$4" -draw "rectangle 0,0 $((w - 1)),$((h - 1))" "PNG32:$1"; }
for i in $(seq 0 14); do png Textures/Decals/top/decal$i.png 64x64 "hsl($((i * 24)),60%,50%)"; done
png Models/palette.png 256x64 '#b0b0b0'
png Textures/road.png 64x64 '#7a5a3a'
png Textures/sky.png 256x128 '#87ceeb'
png Textures/splash.png 512x256 '#202040'
png Textures/timeDiffBG.png 256x64 '#303030'
png Textures/GreenFlag.png 128x96 '#20a020'
png Textures/YellowFlag.png 128x96 '#e0d020'
png Textures/CheckeredFlag.png 128x96 '#f0f0f0'
png Textures/WhiteFlag.png 128x96 '#ffffff'
png Textures/gameLogo2.png 512x128 '#c04020'
png Textures/gameLogo.MonsterTruck1.png 512x128 '#4020c0'
png Textures/upsell2.png 512x256 '#604020'
png Textures/upsell.png 512x256 '#204060'
png Textures/upsellPurchasePrompt.png 256x64 '#406020'
png Textures/VideoBG.png 320x180 '#101010'
png Textures/menuCursor.png 64x64 '#ffd700'
png Textures/menuAdditionalItemBG.png 256x128 '#505070'
png Textures/buttonStart.png 32x32 '#e0e0e0'
png Textures/buttonY.png 32x32 '#e0c000'
png Textures/buttonLB.png 32x32 '#a0a0a0'
png Textures/avatarCamBG.png 128x128 '#304050'
png Textures/avatarCamFG.png 128x128 '#506070'
png Textures/towerBG.png 128x256 '#202020'
png UI/controls.png 256x128 '#404040'
png UI/chronoBG.png 256x64 '#303050'
# A level cell: the choice screen spaces the 12 cells 200 x 101 pixels apart.
png UI/levelBG.png 160x90 '#405030'
frame UI/levelBorder.png 160x90 '#ffffff' 6
frame UI/starBG.png 20x20 '#606060' 3
png UI/star.png 20x20 '#ffd700'
png UI/developerPicture.png 64x64 '#806040'
wav() { mkdir -p SFX; ffmpeg -loglevel error -y -f lavfi -i "$2" -ac 1 -ar 22050 -c:a pcm_s16le "SFX/$1.wav"; }
freq=300
for s in gentlemen rollingstart greenflag cautionflag finallap checkeredflag error menu gearshift applause; do
	wav $s "sine=frequency=$freq:duration=0.25"; freq=$((freq + 60))
done
wav engine "sine=frequency=110:duration=0.5"
wav draft "anoisesrc=duration=0.5:amplitude=0.1"
wav skid "anoisesrc=duration=0.5:amplitude=0.2"
mkdir -p MusicRockAudionautix Videos
ffmpeg -loglevel error -y -f lavfi -i "sine=frequency=220:duration=2" -ac 2 -ar 44100 -c:a libvorbis MusicRockAudionautix/song1.ogg
for v in videoGENTLEMEN videoDIRT; do
	ffmpeg -loglevel error -y -f lavfi -i "color=c=black:s=64x36:d=1:r=10" -c:v libx264 -pix_fmt yuv420p "Videos/$v.mp4"
done

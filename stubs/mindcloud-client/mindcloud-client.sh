#!/bin/sh
# 替身：智慧云（MindCloud）Windows 客户端程序。WebCatcher 在没有登录时启动它；这里只记录被启动过：
# 每次启动向 <ApplicationData>/MindCloud/started.log 追加一行（时间和参数）；ApplicationData 同 Mono：
# $XDG_CONFIG_HOME，未设置时为 $HOME/.config。
dir="${XDG_CONFIG_HOME:-${HOME:-/tmp}/.config}/MindCloud"
mkdir -p "$dir"
echo "$(date '+%Y-%m-%d %H:%M:%S') started $*" >> "$dir/started.log"

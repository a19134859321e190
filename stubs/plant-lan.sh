#!/usr/bin/env bash
# Stand-in for the plant network: a named network namespace holding lo and a veth pair, the
# program's end (titan0, 10.99.0.1/24) listed before the meter's end (meter0, 10.99.0.2/24),
# with multicast routed on them. Runs the command it is given inside the namespace, so mDNS,
# the meters' TCP commands and MQTT never leave this machine. Needs root (ip netns).
# Usage: bash stubs/plant-lan.sh COMMAND [ARGS...]
set -euo pipefail
ns="${PLANT_NS:-titan-plant}"
if ! ip netns list | grep -qw "$ns"; then
    ip netns add "$ns"
    # The peer is created first, so titan0 gets the lower interface index.
    ip -n "$ns" link add meter0 type veth peer name titan0
    ip -n "$ns" addr add 10.99.0.1/24 dev titan0
    ip -n "$ns" addr add 10.99.0.2/24 dev meter0
    for dev in lo titan0 meter0; do ip -n "$ns" link set "$dev" up; done
    ip -n "$ns" route add 224.0.0.0/4 dev titan0
fi
exec ip netns exec "$ns" "$@"

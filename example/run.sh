#!/usr/bin/env bash
# Installs and starts RabbitMQ and Redis where needed, then runs the example against them.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v rabbitmq-server >/dev/null || ! command -v redis-server >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq rabbitmq-server redis-server >/dev/null
fi
redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes >/dev/null
if ! rabbitmqctl -q status >/dev/null 2>&1; then
  rabbitmq-server -detached
  # await_startup gives up while the node is not yet reachable, so it is asked again.
  for _ in $(seq 30); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 2; done
fi
dotnet run --project Example.csproj

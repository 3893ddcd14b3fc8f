#!/usr/bin/env bash
# Runs a command with the Windows host's stand-ins in reach: robocopy on PATH and the stand-in
# PowerShell modules (ServerManager, WebAdministration, the service cmdlets) on PSModulePath.
# Used by the README's test and start commands and by .ci/run.
stubs=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export PATH="$stubs/bin:$PATH"
export PSModulePath="$stubs/powershell${PSModulePath:+:$PSModulePath}"
exec "$@"

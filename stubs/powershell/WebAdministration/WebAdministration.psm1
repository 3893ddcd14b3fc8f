# Stand-in for IIS's WebAdministration module: the application pool cmdlets that IisManager sends and
# Set-ItemProperty on IIS:\AppPools\<pool>, on pools kept as files by Estado.ps1 (the password of a
# pool's identity is not kept). Set-ItemProperty on any other path goes on to PowerShell's own.
. (Join-Path $PSScriptRoot '..' 'Estado.ps1')

function Get-WebAppPoolState([Parameter(Mandatory)][string]$Name) {
    $pool = Read-Estado 'pools' $Name "Cannot find application pool '$Name'."
    if ($pool) { [pscustomobject]@{ Value = $pool.State } }
}

function New-WebAppPool([Parameter(Mandatory)][string]$Name) {
    if (Test-Path (Get-ArquivoEstado 'pools' $Name)) { Write-Error "Application pool '$Name' already exists."; return }
    $pool = [pscustomobject]@{ Name = $Name; State = 'Started'; managedRuntimeVersion = 'v4.0'; processModel = $null }
    Write-Estado 'pools' $Name $pool
    $pool
}

function Set-EstadoPool([string]$Name, [string]$State) {
    $pool = Read-Estado 'pools' $Name "Cannot find application pool '$Name'."
    if ($pool) { $pool.State = $State; Write-Estado 'pools' $Name $pool }
}

function Start-WebAppPool([Parameter(Mandatory)][string]$Name) { Set-EstadoPool $Name 'Started' }
function Stop-WebAppPool([Parameter(Mandatory)][string]$Name) { Set-EstadoPool $Name 'Stopped' }

function Set-ItemProperty {
    param([Parameter(Mandatory, Position = 0)][string]$Path, [Parameter(Mandatory)][string]$Name, [Parameter(Mandatory)]$Value)
    if ($Path -notmatch '^IIS:\\AppPools\\(.+)$') { Microsoft.PowerShell.Management\Set-ItemProperty @PSBoundParameters; return }
    $pool = Read-Estado 'pools' $Matches[1] "Cannot find application pool '$($Matches[1])'."
    if (-not $pool) { return }
    if ($Value -is [hashtable]) { $Value.Remove('password'); $Value = [pscustomobject]$Value }
    $pool.$Name = $Value
    Write-Estado 'pools' $pool.Name $pool
}

Export-ModuleMember -Function Get-WebAppPoolState, New-WebAppPool, Start-WebAppPool, Stop-WebAppPool, Set-ItemProperty

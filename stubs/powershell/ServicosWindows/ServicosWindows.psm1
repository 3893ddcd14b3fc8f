# Stand-in for the Windows service cmdlets of Microsoft.PowerShell.Management, which PowerShell lacks
# off Windows: Get-Service, New-Service, Start-Service, Stop-Service and Restart-Service, on services
# kept as files by Estado.ps1. Loaded on first use through PSModulePath.
. (Join-Path $PSScriptRoot '..' 'Estado.ps1')

function Get-Service([Parameter(Mandatory)][string]$Name) {
    Read-Estado 'servicos' $Name "Cannot find any service with service name '$Name'."
}

function New-Service {
    param([Parameter(Mandatory)][string]$Name, [string]$DisplayName, [string]$Description,
        [Parameter(Mandatory)][string]$BinaryPathName, [pscredential]$Credential, [string]$StartupType = 'Automatic')
    if (Test-Path (Get-ArquivoEstado 'servicos' $Name)) { Write-Error "Service '$Name' already exists."; return }
    $servico = [pscustomobject]@{ Name = $Name; DisplayName = $DisplayName; Description = $Description
        BinaryPathName = $BinaryPathName; UserName = $Credential.UserName; StartType = $StartupType; Status = 'Stopped' }
    Write-Estado 'servicos' $Name $servico
    $servico
}

function Set-StatusServico([string]$Name, [string]$Status) {
    $servico = Get-Service -Name $Name
    if ($servico) { $servico.Status = $Status; Write-Estado 'servicos' $Name $servico }
}

function Start-Service([Parameter(Mandatory)][string]$Name) { Set-StatusServico $Name 'Running' }
function Stop-Service([Parameter(Mandatory)][string]$Name) { Set-StatusServico $Name 'Stopped' }
function Restart-Service([Parameter(Mandatory)][string]$Name, [switch]$Force) { Set-StatusServico $Name 'Running' }

Export-ModuleMember -Function Get-Service, New-Service, Start-Service, Stop-Service, Restart-Service

# Stand-in for Windows Server's ServerManager module: Install-WindowsFeature records each feature as
# a file by Estado.ps1; Web-Server brings the IIS service W3SVC, as it does on Windows.
. (Join-Path $PSScriptRoot '..' 'Estado.ps1')

function Install-WindowsFeature([Parameter(Mandatory)][string[]]$Name, [switch]$IncludeManagementTools) {
    foreach ($recurso in $Name) { Write-Estado 'recursos' $recurso ([pscustomobject]@{ Name = $recurso; Installed = $true }) }
    if ($Name -contains 'Web-Server' -and -not (Test-Path (Get-ArquivoEstado 'servicos' 'W3SVC'))) {
        Write-Estado 'servicos' 'W3SVC' ([pscustomobject]@{ Name = 'W3SVC'; DisplayName = 'World Wide Web Publishing Service'; Status = 'Running' })
    }
    [pscustomobject]@{ Success = $true; RestartNeeded = 'No'; FeatureResult = $Name }
}

Export-ModuleMember -Function Install-WindowsFeature

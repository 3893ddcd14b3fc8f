# Shared by the stand-in PowerShell modules: each service, pool or feature is a JSON file under one
# folder, $env:IXTEREN_STUB_ESTADO or else <temp>/ixteren-windows-stub.
function Get-ArquivoEstado([string]$Tipo, [string]$Nome) {
    $raiz = if ($env:IXTEREN_STUB_ESTADO) { $env:IXTEREN_STUB_ESTADO } else { Join-Path ([IO.Path]::GetTempPath()) 'ixteren-windows-stub' }
    $pasta = New-Item -ItemType Directory -Force -Path (Join-Path $raiz $Tipo)
    Join-Path $pasta "$Nome.json"
}

function Read-Estado([string]$Tipo, [string]$Nome, [string]$Erro) {
    $arquivo = Get-ArquivoEstado $Tipo $Nome
    if (Test-Path $arquivo) { return Get-Content -Raw $arquivo | ConvertFrom-Json }
    Write-Error $Erro
}

function Write-Estado([string]$Tipo, [string]$Nome, $Objeto) {
    $Objeto | ConvertTo-Json | Set-Content -Path (Get-ArquivoEstado $Tipo $Nome)
}

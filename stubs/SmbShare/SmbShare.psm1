# Stand-in for Windows' SmbShare module: the machine's table of SMB shares, kept in ~/SmbShares.json.
$Table = Join-Path $HOME 'SmbShares.json'
function Read-Table { if (Test-Path $Table) { @(Get-Content $Table -Raw | ConvertFrom-Json) } else { @() } }
function Save-Table($Shares) { ConvertTo-Json @($Shares) -Depth 4 | Set-Content $Table }
function New-Entry($Name, $AccountName, $AccessRight) { [pscustomobject]@{ Name = $Name; AccountName = $AccountName; AccessRight = $AccessRight } }

function Get-SmbShare {
    [CmdletBinding()] param([string]$Name)
    $Share = Read-Table | Where-Object Name -eq $Name
    if (!$Share) { Write-Error "No share named '$Name'." }
    $Share
}

function Get-SmbShareAccess {
    [CmdletBinding()] param([Parameter(ValueFromPipelineByPropertyName)][string]$Name)
    process { (Read-Table | Where-Object Name -eq $Name).Access }
}

function New-SmbShare {
    [CmdletBinding()] param([string]$Name, [string]$Path, [string[]]$ReadAccess)
    $Share = [pscustomobject]@{ Name = $Name; Path = $Path; Access = @($ReadAccess | ForEach-Object { New-Entry $Name $_ 'Read' }) }
    Save-Table (@(Read-Table) + $Share)
}

function Grant-SmbShareAccess {
    [CmdletBinding()] param([string]$Name, [string[]]$AccountName, [string]$AccessRight, [switch]$Force)
    $Shares = Read-Table
    $Share = $Shares | Where-Object Name -eq $Name
    $Share.Access += $AccountName | ForEach-Object { New-Entry $Name $_ $AccessRight }
    Save-Table $Shares
}

Export-ModuleMember -Function *-Smb*

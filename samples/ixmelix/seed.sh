#!/bin/bash
# Puts the Ixmelix samples' work on the stand-ins started by hand with SUGARCRM_USERS=batch:batchpass,outsourcer:outpass
# (see README): the scan-data request R001 (not_started, two cards; data/ copied to work/data/) for
# IxmelixRequestApplication, and the shared file shared/ScannedProfile_20240401_001.zip (not_verify, assigned to
# outsourcer, two cards) for the outsourcing batches; makes the folders those batches check.
set -e
cd "$(dirname "$0")"
url=${1:-http://127.0.0.1:8090/sugarcrm/service/v2/rest.php}
call() { curl -s "$url" -d input_type=JSON -d response_type=JSON --data-urlencode "method=$1" --data-urlencode "rest_data=$2"; }
id() { sed 's/^{"id":"\([^"]*\)".*/\1/'; }
login() { call login "[{\"user_name\":\"$1\",\"password\":\"$(printf "$2" | md5sum | cut -d' ' -f1)\"}]"; }
mkdir -p work/data work/out/images work/out/idlist work/out/meishidata work/out/archive/images work/out/archive/idlist work/out/archive/meishidata
cp -r data/hotprofile work/data/
session=$(login batch batchpass | id)
fields='"service_name_c":"hotprofile","contract_id_c":"A001","request_id_c":"R001","requested_path_c":"hotprofile/A001/R001",
 "card_count_c":"2","outsource_status_c":"not_started","request_process_count_c":"0","receive_process_count_c":"0"'
echo "request R001: $(call set_entry "{\"session\":\"$session\",\"module_name\":\"hmk_ScanDataContainers\",\"name_value_list\":{$fields}}" | id)"
answer=$(login outsourcer outpass)
session=$(echo "$answer" | id)
user=$(echo "$answer" | sed 's/.*"user_id":{"name":"user_id","value":"\([^"]*\)".*/\1/')
name=ScannedProfile_20240401_001
fields="\"filename\":\"$name.zip\",\"status_id\":\"not_verify\",\"assigned_user_id\":\"$user\",\"request_process_count_c\":\"0\",\"count_c\":\"2\""
share=$(call set_entry "{\"session\":\"$session\",\"module_name\":\"hmk2_FileShares\",\"name_value_list\":{$fields}}" | id)
call set_shareddata "{\"session\":\"$session\",\"document_revision\":{\"id\":\"$share\",\"filename\":\"$name.zip\",\"file\":\"$(base64 -w0 shared/$name.zip)\"}}" > /dev/null
echo "shared file $name: $share"

#!/bin/bash
# Puts the sample scan-data request R001 (R001.zip beside this script: two cards as 018 zips them for 004, request.json
# and trade_on in AdditionalData.xml, with the OCR stand-in's texts and the report's attachment added) on the SugarCRM
# stand-in started by hand with SUGARCRM_USERS=batch:batchpass (see README).
set -e
cd "$(dirname "$0")"
url=${1:-http://127.0.0.1:8090/sugarcrm/service/v2/rest.php}
call() { curl -s "$url" -d input_type=JSON -d response_type=JSON --data-urlencode "method=$1" --data-urlencode "rest_data=$2"; }
id() { sed 's/^{"id":"\([^"]*\)".*/\1/'; }
session=$(call login "[{\"user_name\":\"batch\",\"password\":\"$(printf batchpass | md5sum | cut -d' ' -f1)\"}]" | id)
fields='"contract_id_c":"A001","request_id_c":"R001","request_type_c":"mfp","service_name_c":"hotprofile","request_version_c":"2",
 "card_exchange_date_c":"2024-04-01","owner_department_c":"営業部","owner_full_name_c":"山田太郎","description":"展示会",
 "request_count_c":"2","temporary_registered_c":"0","ocr_process_count_c":"0","handwritten_to_exchange_date_c":"0",
 "input_priority_language_c":"japanese","enabled_second_language_c":"0"'
entry=$(call set_entry "{\"session\":\"$session\",\"module_name\":\"velmetix_ScanDataContainers\",\"name_value_list\":{$fields}}" | id)
call set_scandata "{\"session\":\"$session\",\"document_revision\":{\"id\":\"$entry\",\"filename\":\"R001.zip\",\"file\":\"$(base64 -w0 R001.zip)\"}}"
echo " request R001: $entry"
